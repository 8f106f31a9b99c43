/*
 * A PaAlarm that implements IEditableObject with empty methods, so begin, cancel and end edit
 * calls change nothing.
 */
using System.ComponentModel;
using PAConfigData.Alarms;

namespace PAConfigModel.Models
{
    public class PaAlarmSequence : PaAlarm,IEditableObject
    {
        public PaAlarmSequence():base()
        {
           
        }

        public void BeginEdit()
        {
 
        }

        public void CancelEdit()
        {
            
        }

        public void EndEdit()
        {
            
        }
    }
}
