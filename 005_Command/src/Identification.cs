namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    /// <summary>
    /// A custom component identification sent by the IDE: &lt;Identification name isTableTest isXmlTest/&gt;.
    /// </summary>
    public class Identification
    {
        private string _name;
        private bool _isTableTest;
        private bool _isXmlTest;

        public Identification()
        {
        }

        public Identification(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsTableTest
        {
            get { return _isTableTest; }
            set { _isTableTest = value; }
        }

        public bool IsXmlTest
        {
            get { return _isXmlTest; }
            set { _isXmlTest = value; }
        }
    }
}
