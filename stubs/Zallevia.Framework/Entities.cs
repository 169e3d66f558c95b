// Stand-in for the host platform's typed entity classes and culture texts. Not the host's code:
// only the members that the parts call.
using System;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;

namespace Zallevia.Framework.BusinessLogic.GenericEntity.Generated
{
    public class PersonsClass : ZalleviaGenericEntityBase
    {
        public string Email1 => Convert.ToString(GetValue("Email1"));
        public string PhoneAreaCode => Convert.ToString(GetValue("PhoneAreaCode"));
        public string Phone => Convert.ToString(GetValue("Phone"));
        public long AddressID => Value<long>("AddressID");
        public long BillingAddressID => Value<long>("BillingAddressID");
        public long HomeAddressID => Value<long>("HomeAddressID");
        public string PreferredBillingAddress => Convert.ToString(GetValue("PreferredBillingAddress"));
        public string PreferredShippingAddress => Convert.ToString(GetValue("PreferredShippingAddress"));
    }

    public class CompaniesClass : ZalleviaGenericEntityBase
    {
        public string MainEmail => Convert.ToString(GetValue("MainEmail"));
        public long AddressID => Value<long>("AddressID");
        public long BillingAddressID => Value<long>("BillingAddressID");
        public ZalleviaGenericEntityBase MainPhoneIDObject => ZalleviaApplication.GetEntityObject("Phone Numbers", Value<long>("MainPhoneID"));
    }
}

namespace Zallevia.Applications.Persons
{
    /// <summary>A person's saved payment method: the base of the entity plug-in the entity list names.</summary>
    public class PersonSPMEntity : ZalleviaGenericEntityBase
    {
    }
}

namespace Zallevia.Applications.CompanyObject
{
    /// <summary>A company's saved payment method: the base of the entity plug-in the entity list names.</summary>
    public class CompanySPMEntity : ZalleviaGenericEntityBase
    {
    }
}

namespace Zallevia.Framework.BusinessLogic
{
    public static class CultureUtility
    {
        /// <summary>The text for the user's culture; here always the default text.</summary>
        public static string GetCultureLocal(string Key, string DefaultText, UserCredentials Credentials)
        {
            return DefaultText;
        }
    }
}
