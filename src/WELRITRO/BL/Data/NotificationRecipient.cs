/*
 * Holds one contact's notification preferences and gives value equality over them, so recipients
 * with the same contact and flags compare equal.
 */
using System;

namespace WELRITRO.BL.Data
{
	/// <summary>
	/// Summary description for NotificationRecipient.
	/// </summary>
	public class NotificationRecipient : IEquatable<NotificationRecipient> 
    {
        public string contactRef { get; set; }
        internal bool wantWx { get; private set; } 
        internal bool wantMap { get; private set; }
        public bool Enabled { get; private set; }

        private NotificationRecipient() { }

        public NotificationRecipient(string contactRef, 
            bool wantWx, 
            bool wantMap,
            bool enabled)
        {
            this.contactRef = contactRef;
            this.wantWx = wantWx;
            this.wantMap = wantMap;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Two recipients are equal only when all four values match; a null argument is never
        /// equal.
        /// </summary>
        public bool Equals(NotificationRecipient recipient)
        {
            //Check whether the compared object is null.
            if (recipient == null) 
                return false;
 
            //Check whether the compared object references the same data.
            if (Object.ReferenceEquals(this, recipient))
                return true;

            //Check whether the recipients' properties are equal.
            return this.contactRef == recipient.contactRef 
                && this.wantWx == recipient.wantWx
                && this.wantMap == recipient.wantMap
                && this.Enabled == recipient.Enabled;
        }

        /// <summary>
        /// Enabled is left out of the hash, which still agrees with Equals, since equal recipients
        /// share the three hashed values. With XOR, true and true for wantWx and wantMap cancel out
        /// (1^1 = 0), so for a given contactRef that pair hashes the same as false and false.
        /// </summary>
        public override int GetHashCode()
        {
            int hashContactRef = contactRef == null ? 0 : contactRef.GetHashCode();
            int hashWx = wantWx.GetHashCode();
            int hashMap = wantMap.GetHashCode();

            return hashContactRef ^ hashWx ^ hashMap;
        }

        public override string ToString()
        {
            return String.Format("Contact:{0}, WantWx:{1}, WantMap{2}",
                this.contactRef,
                this.wantWx,
                this.wantMap);
        }
	}
}
