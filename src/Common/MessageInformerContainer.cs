/*
 * Keeps an ordered queue of message strings and mirrors each newly added one onto an optional
 * informer widget. Messages are appended at the end and removed from the front, and getContent
 * hands out the live list rather than a copy.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class MessageInformerContainer
    {
        List<String> _msgContent = new List<String>();
        Gui.MessageInformerWidget _informer;

        public MessageInformerContainer()
        {

        }
        public List<String> getContent()
        {
            return _msgContent;
        }

        public void setInformer(Gui.MessageInformerWidget informer)
        {
            this._informer = informer;
        }

        public void addMessage(String text)
        {
            _msgContent.Add(text);
            // The widget may be set late or never; messages queue up either way, and the widget
            // shows only the latest added text.
            if (_informer != null)
                _informer.setText(text);
        }

        public void removeFirst()
        {
            // Does nothing when the queue is empty.
            if (_msgContent.Count > 0)
                _msgContent.RemoveAt(0);
        }
        
    }
}
