/*
 * Holds one name with an untyped value. GlobalJS stores script text as the name and the module id
 * as the value.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public class NameValuePair
    {
        private string _name;
        private object _value;

        public NameValuePair() { }

        public NameValuePair(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
