/*
 * Maps message names to the MSAA extension's action and command classes and builds an instance for
 * an incoming MessageData. The static constructor fills the table once. CreateMessageInstance
 * looks for a key that exactly and case-sensitively equals the message name. It then creates that
 * type through its parameterless constructor and lets the instance load its own data.
 */
using System;
using System.Collections.Generic;

using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class MessageBuilder
    {

        private static Dictionary<string, Type> _types;

        static MessageBuilder()
        {
            _types = new Dictionary<string, Type>();
            // Dictionary.Add throws on a duplicate key, which would fail the static constructor,
            // so each name may appear only once.
            _types.Add("MouseClick", typeof(MSAAMouseClick) );
            _types.Add("SetText", typeof(MSAASetText));
            _types.Add("Check",typeof(MSAACheck));
            _types.Add("Click", typeof(MSAAClick));
            _types.Add("Select", typeof(MSAASelect));
            
            _types.Add("SelectNode", typeof(MSAASelectNode));
           

            // SelectNode is also registered with the toolbar's own MessageBuilder, so that factory
            // can build it as well.
            Oracle.GALDELIX.OpenScript.IEToolBar.Util.MessageBuilder.RegisterMessage(
                "SelectNode",
                typeof(MSAASelectNode));
                
                

           _types.Add("GetChildren", typeof(GetMSAAChildrenCommand));
           _types.Add("GetElementPosition", typeof(GetMSAAObjectPositionCommand));
           _types.Add("CaptureObject", typeof(CaptureObjectCommand));
       }




         //根据command名称来创建对应的Command类，并加载数据
        public static MessageBase CreateMessageInstance(MessageData message)
        {
            Dictionary<string, Type>.KeyCollection keys = _types.Keys;
            foreach (string command in keys)
            {
                if (command.Equals(message.Name))
                {
                    Type type = _types[command];
                    MessageBase instance = Activator.CreateInstance(type) as MessageBase;
                    instance.Load(message);
                    return instance;
                }
            }

            // A name with no entry yields null rather than an exception.
            return null;
        }     

    }
}
