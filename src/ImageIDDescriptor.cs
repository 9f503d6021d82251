/*
 * Identifies an image by its image ID and collection ID, plus a flag that marks it as public or
 * private, as a data contract that Json.NET can write out. MakeKey builds a text key from the two
 * IDs only. Equals and GetHashCode compare all three fields, so two descriptors that differ only
 * in IsPublic share a key but are not equal.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FTM.Research
{ 
    /// <summary>
    /// Contains ID for an image and its collection, plus an indicator if this is from a public or private collection
    /// </summary>
    [DataContract]
    public class ImageIDDescriptor : IEquatable<ImageIDDescriptor>
    { 
        /// <summary>
        /// Const constructor
        /// </summary>
        public ImageIDDescriptor(string imageId, string collectionId, bool isPublic = true)
        {
            ImageId = imageId;
            CollectionId = collectionId;
            // If isPublic is omitted it is true, which matches the property initializer and the
            // value Json.NET fills in when isPublic is missing from JSON.
            IsPublic = isPublic;
        }

        /// <summary>
        /// Creates a string with imageId:collectionId
        /// </summary>
        /// <returns></returns>
        public string MakeKey()
        {
            // For ImageId "a1" and CollectionId "c9" the key is "a1:c9". A null part appends
            // nothing, so a null ImageId gives ":c9". IsPublic is not part of the key.
            StringBuilder ks = new StringBuilder();
            ks.Append(ImageId)
                .Append(":")
                .Append(CollectionId);

            return ks.ToString();
        }

        /// <summary>
        /// Unique identifier for the image
        /// </summary>
        /// <value>Unique identifier for the image</value>
        [DataMember(Name="imageId", EmitDefaultValue = false)]
        public string ImageId { get; set; }

        /// <summary>
        /// Unique identifier for the image collection
        /// </summary>
        /// <value>Unique identifier for the image collection</value>
        [DataMember(Name="collectionId", EmitDefaultValue = false)]
        public string CollectionId { get; set; }

        /// <summary>
        /// Indicates if these are public (or private) images
        /// </summary>
        /// <value>Indicates if these are public (or private) images</value>
        [DataMember(Name="isPublic", EmitDefaultValue = false)]
        [System.ComponentModel.DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsPublic { get; set; } = true;

        /// <summary>
        /// Debug
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each line ends with "\n", and the bool prints as True or False, for example "
            // IsPublic: True".
            var sb = new StringBuilder();
            sb.Append("class ImageIDDescriptor {\n");
            sb.Append("  ImageId: ").Append(ImageId).Append("\n");
            sb.Append("  CollectionId: ").Append(CollectionId).Append("\n");
            sb.Append("  IsPublic: ").Append(IsPublic).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Json.NET uses the DataMember names here, so the keys are imageId, collectionId and
            // isPublic.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            // A null argument, or one that is not an ImageIDDescriptor, becomes null through as
            // and so compares unequal.
            return Equals(obj as ImageIDDescriptor);
        }

        /// <summary>
        /// Returns true if ImageIDDescriptor instances are equal
        /// </summary>
        /// <param name="other">Instance of ImageIDDescriptor to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ImageIDDescriptor other)
        {
            if (other == null)
                return false;

            // Two null IDs count as equal. String equality is ordinal and case-sensitive, so "A1"
            // and "a1" differ.
            return 
                (
                    this.ImageId == other.ImageId ||
                    this.ImageId != null &&
                    this.ImageId.Equals(other.ImageId)
                ) && 
                (
                    this.CollectionId == other.CollectionId ||
                    this.CollectionId != null &&
                    this.CollectionId.Equals(other.CollectionId)
                ) &&
                (
                    this.IsPublic == other.IsPublic
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            unchecked 
            { // Overflow is fine, just wrap
                // Starts at 41 and folds in each field by multiplying by 59. A null ID is skipped,
                // which still agrees with Equals because equal descriptors have nulls in the same
                // fields. With both IDs null the result is 41 * 59 + 1 = 2420 when IsPublic is
                // true and 2419 when it is false.
                int hash = 41;
                
                if (ImageId != null)
                    hash = hash * 59 + ImageId.GetHashCode();
                    
                if (CollectionId != null)
                    hash = hash * 59 + CollectionId.GetHashCode();
                    
                hash = hash * 59 + IsPublic.GetHashCode();

                return hash;
            }
        }
    }
}
