/*
 * Form model holding a list of selectable public categories plus an integer srcPageVal; Categories
 * starts as an empty list so views and binders can add to it or enumerate it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using WCResources;
namespace WorldCardCloud.ViewModels
{
    public class EditPublicCategoryViewModel
    {
        public int srcPageVal { get; set; }
        public List<SelectPublicCategoryViewModel> Categories { get; set; }
        public EditPublicCategoryViewModel() { Categories = new List<SelectPublicCategoryViewModel>(); }
    }
    public class SelectPublicCategoryViewModel
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public bool IsMovable { get; set; }
        public string Cascade { get; set; }
    }
}
