/*
 * Records one license activation key with its type, validity flags and window, item count, player
 * and screen type, customer, a Screen reference, a signature byte array, and purchase and renewal
 * dates. The full constructor leaves the purchase and renewal dates, customer, screen and
 * signature at their defaults.
 */
using System;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models {
    public class LicenseKey : Resource {
        public string ActivationKey { get; set; }
        public string LicenseType { get; set; }
        public bool IsValid { get; set; }
        public string Comment { get; set; }
        public int ItemCount { get; set; }
        public DateTimeOffset PurchaseDate { get; set; }
        public DateTimeOffset ValidFrom { get; set; }
        public DateTimeOffset ValidTo { get; set; }
        public string PlayerType { get; set; }
        public string ScreenType { get; set; }
        public bool IsActive { get; set; }
        public string Customer { get; set; }
        public Screen Screen { get; set; }
        public byte[] Signature { get; set; }
        public DateTimeOffset RenewalDate { get; set; }

        public LicenseKey() { }

        public LicenseKey(int id) {
            Id = id;
        }

        /// <summary>
        /// validFrom and validTo are DateTime values converted implicitly to DateTimeOffset by
        /// their Kind: a Utc value gets offset zero, while a Local or Unspecified value takes the
        /// machine's local offset.
        /// </summary>
        public LicenseKey(int id, string activationKey, string licenseType, bool isValid, string comment, int itemCount,
            string description, DateTime validFrom, DateTime validTo, string playerType, string screenType, bool isActive) {
            Id = id;
            ActivationKey = activationKey;
            LicenseType = licenseType;
            IsValid = isValid;
            Comment = comment;
            ItemCount = itemCount;
            Description = description;
            ValidFrom = validFrom;
            ValidTo = validTo;
            PlayerType = playerType;
            ScreenType = screenType;
            IsActive = isActive;
        }
    }
}
