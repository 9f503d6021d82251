using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel;
using Newtonsoft.Json;


namespace FTM.Research
{
    [DataContract]
    public class ImageIDDescriptor : IEquatable<ImageIDDescriptor>
    {
        /// <summary>
        /// Gets or Sets ImageId
        /// </summary>
        [DataMember(Name = "imageId", EmitDefaultValue = false)]
        public string ImageId { get; set; }

        /// <summary>
        /// Gets or Sets CollectionId
        /// </summary>
        [DataMember(Name = "collectionId", EmitDefaultValue = false)]
        public string CollectionId { get; set; }

        /// <summary>
        /// Gets or Sets isPublic
        /// </summary>
        [DataMember(Name = "isPublic", EmitDefaultValue = false)]
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsPublic { get; set; } = true;

        public ImageIDDescriptor(string imageId, string collectionId, bool isPublic = true)
        {
            ImageId = imageId;
            CollectionId = collectionId;
            IsPublic = isPublic;
        }

        public string MakeKey()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ImageId).Append(":").Append(CollectionId);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class ImageIDDescriptor {\n");
            sb.Append("  ImageId: ").Append(ImageId).Append("\n");
            sb.Append("  CollectionId: ").Append(CollectionId).Append("\n");
            sb.Append("  IsPublic: ").Append(IsPublic).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ImageIDDescriptor);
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
            unchecked // Overflow is fine, just wrap
            {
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
