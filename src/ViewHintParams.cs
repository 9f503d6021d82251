/*
 * Holds a person ID and an ignored-hints flag, and writes them as single-line JSON.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace FTM.Research
{
    [DataContract]
    class ViewHintParams
    {
		readonly int _personId;
		readonly bool _ignoredHints;

		public ViewHintParams(int personId, bool ignoredHints)
		{
			_personId = personId;
			_ignoredHints = ignoredHints;
		}

	    /// <summary>
	    /// Default values are left out of the JSON, so new ViewHintParams(0, false) serializes to
	    /// {}.
	    /// </summary>
	    [DataMember(Name = "PersonID", EmitDefaultValue = false)]
	    public int PersonID => _personId;

	    [DataMember(Name = "IgnoredHints", EmitDefaultValue = false)]
	    public bool IgnoredHints => _ignoredHints;

		public string ToJson()
		{
			// Json.NET honours the DataContract attributes, so only the two DataMember properties
			// are written.
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}
}
