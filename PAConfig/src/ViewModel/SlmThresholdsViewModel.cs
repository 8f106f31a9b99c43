/*
 * Exposes an SlmThresholdsItem to a view together with a combined header: for example, root "R",
 * parent header "P" and header "T" give "R/P T".
 */
using GalaSoft.MvvmLight;
using PAConfigModel.Models;

namespace PAConfig.ViewModel
{
    public class SlmThresholdsViewModel : ViewModelBase
    {
        private SlmThresholdsItem slmThresholdsItem;
        public SlmThresholdsViewModel(SlmThresholdsItem item)
        {
            slmThresholdsItem = item;
        }
        public override void Cleanup()
        {
            base.Cleanup();
        }
        public SlmThresholdsItem SlmThresholdsItem
        {
            get { return slmThresholdsItem; }
        }
        public string RootHeader
        {
            get { return string.Format("{0}/{1} {2}", slmThresholdsItem.RootHeader, slmThresholdsItem.Parent.Header, slmThresholdsItem.Header); }
        }
    }
}
