/*
 * Holds the service's settings for event expiry, cleanup batches and database limits, with
 * defaults and DataAnnotations ranges that are checked when these options are validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Ixdalin.Events.Api.Configuration
{
    public class EventsApiOptions
    {
        [Range(1, 86400, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int ExpireFrequency
        {
            get => string.IsNullOrEmpty(ExpireTime) ? _expireFrequency : 50;
            set => _expireFrequency = value;
        }
        
        public string ConnectionString { get; set; }

        /// <summary>
        /// Zero is allowed; 365 is used when the setting is not supplied.
        /// </summary>
        [Range(0, 9999, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int DaysToKeep { get; set; } = 365;

        [Range(0, 100, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int MaxDbUsagePercent { get; set; } = 85;

        /// <summary>
        /// The size of each deletion batch, between 5000 and 1000000 rows.
        /// </summary>
        [Range(5000, 1000000, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int DeletionSize { get; set; } = 100000;
        
        /// <summary>
        /// Requires two digits, a colon and two digits, such as "02:30". A null or empty value
        /// passes this check.
        /// </summary>
        [RegularExpression("^[0-9]{2}:[0-9]{2}$")]
        public string ExpireTime { get; set; } 

        [Range(30, 999, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int DeletionTimeout { get; set; } = 300;

        /// <summary>
        /// Stores what ExpireFrequency's setter receives. The getter reads it only while ExpireTime
        /// is null or empty.
        /// </summary>
        private int _expireFrequency = 60;

        [Range(0, 99999999, ErrorMessage = "Value for {0} must be between {1} and {2}.")]
        public int MaxDbEvents { get; set; } = 2000000;
    }
}
