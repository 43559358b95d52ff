/*
 * Serializable description of a failed login: a reason, a plain description, a resource key, the
 * server version and details. LocalizedDescription prefers loading the text through StringLoader
 * by key and returns Description only when the key is null. An empty key still goes to
 * StringLoader. The constructor's serverVersion and details default to null.
 */
namespace ralvaTra.Patient.Data
{
	using System.Runtime.Serialization;
	using Toolbox.Utils;

	[DataContract]
	public class LoginFault
	{
		[DataMember]
		public LoginFaultTypes Reason { get; set; }
		[DataMember]
		public string Description { get; set; }
        [DataMember]
        public string DescriptionResourceKey { get; set; }
		[DataMember]
		public string ServerVersion { get; set; }
        [DataMember]
        public string DetailedDescription { get; set; }

       public string LocalizedDescription
	   {
	       get
	       {
	           // Only null falls back to Description; any non-null key, empty or unknown, is
	           // passed to StringLoader.
	           if (DescriptionResourceKey != null)
	           {
                   return StringLoader.LoadString(DescriptionResourceKey);
	           }
	           else
	           {
	               return Description;
	           }
          }
	   }

        public LoginFault()
        {
        }

	    public LoginFault(LoginFaultTypes reason, string description, string descriptionResourceKey, string serverVersion = null, string details = null)
	    {
	        Reason = reason;
	        Description = description;
            DescriptionResourceKey = descriptionResourceKey;
	        ServerVersion = serverVersion;
	        DetailedDescription = details;
	    }
	}
}
