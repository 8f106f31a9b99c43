/*
 * Refines the base commit rule for a Mib2 RadDataForm so that nothing can be committed while there
 * is no current item.
 */
using PAConfigModel.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataForm;

namespace PAConfig.Helpers
{
    public class Mib2DataFormCommandProvider : DataFormCommandProvider
    {
        public Mib2DataFormCommandProvider() : base(null)
        {
        }

        public Mib2DataFormCommandProvider(RadDataForm dataForm) : base(dataForm)
        {
        }

        /// <summary>
        /// A null current item returns false before the base check is consulted.
        /// </summary>
        protected override bool CanCommitEditExecute()
        {
            if (DataForm.CurrentItem == null)
            {
                return false;
            }
            return base.CanCommitEditExecute();
        }
    }
}
