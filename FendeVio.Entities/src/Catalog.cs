using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// A catalog file entry; Id, Name, FullPath and LastOpened are plain stored values.
    /// </summary>
    public class Catalog
    {
        /// <summary>
        /// Gets or sets the file id
        /// </summary>
        /// <value>Gets or sets the file id.</value>
        public Int32 Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>The full path.</value>
        public String? FullPath { get; set; }
        
        /// <summary>
        /// Gets or sets the last opened date/time.
        /// </summary>
        /// <value>The last opened date/time.</value>
        [ComVisible(false)]
        public DateTime? LastOpened { get; set; }

        /// <summary>
        /// Gets or sets the UID.
        /// </summary>
        /// <value>The UID.</value>
        public String? Uid { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a shared catalog - which is also known as the "Central" Catalog in winbidlator.
        /// </summary>
        /// <value><c>true</c> if this instance is shared; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public Boolean IsShared => Uid is null;
    }
}
