/*
 * Renders the shared Error view for server errors; besides this one action, the class holds only a
 * logger.
 */
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.ViewModels;
using WCDatabase.Models;
using WCResources;
using System.Reflection;
using System.Data.Entity.Validation;
using log4net;

namespace WorldCardCloud.Controllers
{
    public class ErrorController : BaseController
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ActionResult ServerError()
        {
            return View("Error");
        }
    }
}
