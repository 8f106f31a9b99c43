/*
 * Pairs a fault name with its SrcState; both are set in the constructor and stay writable
 * afterwards.
 */
using PAConfigData.Enums;

namespace PAConfigModel.Models
{
    public class FaultState
    {
        public FaultState(string name, SrcState state)
        {
            this.Name = name;
            this.State = state;
        }
        public string Name { get; set; }
        public SrcState State { get; set; }
    }
}
