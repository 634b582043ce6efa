/*
 * One priced labor line for a job: a name, a rate and hours. Id, JobId, UserId and EditDate carry
 * JsonIgnore, so JSON holds only ItemName, Rate and Hours.
 */
using System;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    public class LaborLineItem
    {
        [JsonIgnore]
        public int Id { get; set; }

        [JsonIgnore]
        public int JobId { get; set; }

        public string ItemName { get; set; }

        public decimal Rate{ get; set; }

        [Obsolete]        
        [JsonIgnore]
        public int UserId { get; set; }

        [Obsolete]        
        [JsonIgnore]
        public DateTime EditDate { get; set; }

        #region Name Map
        public float Hours { get; set; }
        #endregion
    }
}
