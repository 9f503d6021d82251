/*
 * Holds one person together with an array of moniker strings as a plain XML-serializable data
 * object in the Search namespace. XmlSerializer writes the array as a Monikers element containing
 * one Moniker child per entry.
 */
using FTM.Services;

namespace FTM.Research
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:service.treeapp.example/Search")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "urn:service.treeapp.example/Search", IsNullable = true)]
    public class IgnoredRecordsType
    {
        private PersonType _person;
        /// <summary>
        /// Either field can stay null; the class performs no checks and simply stores and returns
        /// whatever the setters receive.
        /// </summary>
        private string[] _monikers;

        /// <remarks/>
        public PersonType Person
        {
            get
            {
                return this._person;
            }
            set
            {
                this._person = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Moniker", IsNullable = false)]
        public string[] Monikers
        {
            get
            {
                return this._monikers;
            }
            set
            {
                this._monikers = value;
            }
        }
    }
}
