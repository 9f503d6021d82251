/*
 * Data type for XML serialization in the Search namespace that pairs a person with the string
 * monikers of records set aside for that person.
 */
namespace FTM.Research
{
    using System.Xml.Serialization;
    using FTM.Services;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:service.treeapp.example/Search")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:service.treeapp.example/Search", IsNullable=true)]
    public class IgnoredRecordsType {
        
        private PersonType _person;

        private string[] _monikers;
        
        public PersonType Person {
            get {
                return this._person;
            }
            set {
                this._person = value;
            }
        }
        
        /// <summary>
        /// Serialized as a Monikers element with one Moniker child per string; IsNullable=false
        /// means a null entry gets no nil element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Moniker", IsNullable=false)]
        public string[] Monikers {
            get {
                return this._monikers;
            }
            set {
                this._monikers = value;
            }
        }
    }
}
