/*
 * Row shapes for a jqGrid. JQGridRowViewModel keeps the cell values as a positional object array,
 * and JQRowObj keeps them as a named JQCell. The two private helpers convert between the forms
 * with the same fixed order of icon, name, source, type and abnormal flag, so both must change
 * together.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    #region JQ Grid Row
    public class JQGridRowViewModel
    {
        public string id;
        public object[] cell;
        public bool bFromAD;

        public JQGridRowViewModel() { this.bFromAD = false; }
        /// <summary>
        /// Builds the array form from a JQCell; id is left null.
        /// </summary>
        public JQGridRowViewModel(JQCell cl)
        {
            this.cell = Cell_ClassToArray(cl);
        }
        /// <summary>
        /// Reads only the vm argument, not this instance, copying id across and unpacking the cell
        /// array.
        /// </summary>
        public JQRowObj ConvertToRowObj(JQGridRowViewModel vm)
        {
            JQRowObj ro = new JQRowObj()
            {
                id = vm.id,
                cell = Cell_ArrayToClass(vm.cell)
            };

            return ro;
        }
        /// <summary>
        /// Each unboxing cast throws InvalidCastException when a slot holds another type, such as a
        /// long at index 3, and an array shorter than five throws IndexOutOfRangeException.
        /// </summary>
        private JQCell Cell_ArrayToClass(object[] cell)
        {
            JQCell jc = new JQCell()
            {
                JQF_AngIcon = (string)cell[0],
                JQF_AngName = (string)cell[1],
                JQF_ADSource = (string)cell[2],
                JQF_AngType = (int)cell[3],
                JQF_IsAccountAbnormal = (bool)cell[4]
            };

            return jc;
        }

        private object[] Cell_ClassToArray(JQCell cell)
        {
            object[] arr = new object[] {
                cell.JQF_AngIcon,
                cell.JQF_AngName,
                cell.JQF_ADSource,
                cell.JQF_AngType,
                cell.JQF_IsAccountAbnormal
            };

            return arr;
        }
    }

    public class JQRowObj
    {
        public string id;
        public JQCell cell;

        public JQRowObj() { this.cell = new JQCell(); }
    }
    public class JQCell
    {
        public string JQF_AngIcon;
        public string JQF_AngName;
        public string JQF_ADSource;
        public int JQF_AngType;
        public bool JQF_IsAccountAbnormal;
    }
    #endregion
}
