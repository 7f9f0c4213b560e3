/*
 * License key resource carrying the activation key, license type, validity flags and window, item
 * count, player type and customer. One constructor sets only the id; the full one fills most
 * fields but leaves PurchaseDate and Customer at their defaults.
 */
using System;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/licmandata/id
    /// </summary>
    public class LicenseKey : Resource
    {
        public string ActivationKey { get; set; }

        public string LicenseType { get; set; }

        public bool IsValid { get; set; }

        public string Comment { get; set; }

        public int ItemCount { get; set; }

        public DateTimeOffset PurchaseDate { get; set; }

        public DateTimeOffset ValidFrom { get; set; }

        public DateTimeOffset ValidTo { get; set; }

        public string PlayerType { get; set; }

        public bool IsActive { get; set; }

        public string Customer { get; set; }


        public LicenseKey()
        {
        }

        public LicenseKey(int id)
        {
            Id = id;
        }

        public LicenseKey(int id, string activationKey, string licenseType, bool isValid, string comment, int itemCount, string description,
            DateTime validFrom, DateTime validTo, string playerType, bool isActive)
        {
            Id = id;
            ActivationKey = activationKey;
            LicenseType = licenseType;
            IsValid = isValid;
            Comment = comment;
            ItemCount = itemCount;
            Description = description;
            // The DateTime arguments convert implicitly to DateTimeOffset: a Utc value gets a zero
            // offset, and a Local or Unspecified one gets the machine's local offset.
            ValidFrom = validFrom;
            ValidTo = validTo;
            PlayerType = playerType;
            IsActive = isActive;
        }
    }
}
