/*
 * Carries one operation's input: user name and password, which also form the session cache key,
 * the object path, and extra named values such as type and length. ToString shows only the user
 * name and path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brabefen.StoragePoint.TivoliStorage.Resources
{
    [DataContract]
    public class TivoliRequest
    {
        [DataMember]
        public String Password
        {
            get; set;
        }

        [DataMember]
        public String UserName
        {
            get; set;
        }

        [DataMember]
        public String TivoliPath
        {
            get; set;
        }

        [DataMember]
        public Dictionary<String, String> AdditionalValues;

        public override string ToString()
        {
            return String.Format("UserName:{0}, tivoliPath:{1}", UserName, TivoliPath);
        }

    }

}
