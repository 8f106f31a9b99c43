/*
 * Holds no state. Its constructor does nothing, and Cleanup only runs the base cleanup.
 */
using GalaSoft.MvvmLight;

namespace PAConfig.ViewModel {
    public class OperationViewModel : ViewModelBase {

        public OperationViewModel() {

        }

        public override void Cleanup() {
            base.Cleanup();
        }
    }    
}
