using System;
using System.Collections.Generic;

namespace Entities.Account
{
    /// <summary>Contul utilizatorului, asa cum il intoarce serverul la autentificare.</summary>
    public class UserInfo
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public int MaxDevices { get; set; }
        public DateTime? SubscriptionExpires { get; set; }
        public List<DeviceInfo> Devices { get; set; }
    }

    /// <summary>Un dispozitiv inregistrat pe cont.</summary>
    public class DeviceInfo
    {
        public string Id { get; set; }
        public string HWID { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
