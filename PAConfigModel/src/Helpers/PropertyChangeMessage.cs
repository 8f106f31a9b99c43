using System;
using System.Collections.Generic;

namespace PAConfigModel.Helpers
{
    /// <summary>
    /// Private message maco for communication between the current project view model and the defined view model.
    /// </summary>
    public class PropertyChangeMessage
    {
        private KeyValuePair<string, object> _messageData;
        private Action<KeyValuePair<bool, object>> _messageCallback;

        public PropertyChangeMessage(KeyValuePair<string, object> messageData, Action<KeyValuePair<bool, object>> callback = null)
        {
            _messageData = messageData;
            _messageCallback = callback;
        }

        public KeyValuePair<string, object> MessageData { get { return _messageData; } }

        public Action<KeyValuePair<bool,object>> MessageCallback { get { return _messageCallback; } }
    }
}
