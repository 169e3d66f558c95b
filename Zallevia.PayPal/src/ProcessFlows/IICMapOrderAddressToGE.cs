/*
 * Process-pipeline step that copies an address from a client object onto an order entity and onto
 * a new address record. Config stores the application and opens a DataAction. Run then reads the
 * order from property "GE", the client object from "clientInput" and the target from
 * "addressPrefix". MapPocoToGE reflects over the client object, writing Line1, Line2, City,
 * StateProvince, PostalCode and Country values both to a new Addresses record and to the order's
 * Ship To or Bill To fields. Run saves the address, links its new ID to the order, touches every
 * order line's quantity and recalculates totals.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Zallevia.Applications.OrderEntry;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.BusinessLogic.GenericEntity.Generated;
using Zallevia.Framework.BusinessLogic.ProcessPipeline;
using Zallevia.Framework.BusinessLogic.Properties;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.PayPal.Utilities;

namespace Zallevia.PayPal.ProcessFlows
{
    /// <summary>
    /// A process component that populates Ship To or Bill To data from object passed in. 
    /// Creates new Address record and associates it with an Order.
    /// </summary>
    public class IICMapOrderAddressToGE : IProcessComponent
    {
        /// <summary>
        /// Set by Config; entities and the DataAction depend on it, so Config must run before Run.
        /// </summary>
        private ZalleviaApplication oApplication;
        private ZalleviaProperties oProperties;
        /// <summary>
        /// Created in Config, or lazily by the DataAction property if Config did not set it.
        /// </summary>
        private DataAction oDataAction;

        /// <summary>
        /// The order being updated, read from property "GE" at the start of Run and shared with
        /// MapPocoToGE.
        /// </summary>
        private OrdersEntity _mappedGe;
        /// <summary>
        /// Any object whose readable properties carry the address values; only its property names
        /// and values are used, through reflection.
        /// </summary>
        private object _clientPoco;
        /// <summary>
        /// A DataAction object using which this entity's database transactions are performed. 
        /// </summary>
        public virtual DataAction DataAction
        {
            get
            {
                // Built on first use from the application's credentials, which needs oApplication
                // to be set first.
                if (oDataAction == null)
                    oDataAction = new DataAction(oApplication.UserCredentials);
                return oDataAction;
            }
        }

        protected virtual ZalleviaApplication ApplicationObject
        {
            get { return oApplication; }
        }

        public ZalleviaProperties Properties
        {
            get
            {
                // Run reads the oProperties field directly, so the values for "GE", "clientInput"
                // and "addressPrefix" must be placed through this getter before Run.
                if (oProperties == null)
                {
                    oProperties = new ZalleviaProperties();
                }
                return oProperties;
            }
        }

        public void Config(ZalleviaApplication ApplicationObject)
        {
            try
            {
                // Assigned before the DataAction so the application is kept even if creating the
                // DataAction throws; such an exception is published and not rethrown.
                oApplication = ApplicationObject;
                oDataAction = new DataAction(oApplication.UserCredentials);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }
        public string Run()
        {
            try
            {
                // A direct cast: a value of another type throws InvalidCastException, which the
                // catch below publishes and rethrows.
                _mappedGe = (OrdersEntity)oProperties.GetProperty("GE");
                _clientPoco = oProperties.GetProperty("clientInput");

                if (_mappedGe == null)
                    throw new ArgumentException("Order not found.", "GE");

                // Fields are mapped onto both the order and the new address before anything is
                // saved.
                var addressRecord = MapPocoToGE();

                // Save address
                if (addressRecord.Save(false))
                {
                    // The new address ID is linked as Ship To or Bill To, as the prefix maps the fields.
                    _mappedGe.SetValue(Methods.SafeString(oProperties.GetProperty("addressPrefix")).ToLower() == "shipto" ? "shipToAddressID" : "billToAddressID", addressRecord.RecordID);
                }
                else
                {
                    // LastError from the address record is appended so the save failure reason
                    // reaches the published exception.
                    throw new Exception("Failed to save the address. " + addressRecord.LastError);
                }

                // For every line in the "OrderLines" subtype, the final Quantity equals the value
                // read: for example 3 becomes 8 and then 3 again, so each line is set to a
                // different value and back before totals are recalculated.
                foreach (OrderLinesEntity orderLine in _mappedGe.SubTypes["OrderLines"])
                {
                    var qty = Methods.SafeDouble(orderLine.GetValue("Quantity"));
                    orderLine.SetValue("Quantity", qty + 5);
                    orderLine.SetValue("Quantity", qty);
                }

                // Runs last, after the address is linked and every line has been touched.
                _mappedGe.CalculateOrderTotals(true, true);

            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                // Rethrown after publishing so the caller sees the failure; "SUCCESS" is returned
                // only when no step throws.
                throw;
            }

            return "SUCCESS";
        }

        /// <summary>
        /// Returns an unsaved Addresses record that Run then saves. Property names are compared
        /// after ToLower, so "PostalCode" and "postalcode" both match. Unmatched names and null
        /// values are skipped, leaving the order's existing fields as they were.
        /// </summary>
        private ZalleviaGenericEntityBase MapPocoToGE()
        {
            // ID -1 is passed here, and Run later reads the saved record's RecordID as the new
            // address ID.
            var addressRecord = ApplicationObject.GetEntityObject("Addresses", -1);

            // Get address prefix - if 'shipto' then map fields to Ship To else map to Bill To
            string prefix = Methods.SafeString(oProperties.GetProperty("addressPrefix"));

            foreach (var property in GetClientPocoProperties())
            {
                var value = property.GetValue(_clientPoco);
                if (value != null)
                {
                    if (property.Name.ToLower() == "line1")
                    {
                        addressRecord.SetValue("Line1", value);
                        // The comparison is case-insensitive, and any prefix other than "shipto",
                        // empty included, maps to the Bill To fields.
                        if (prefix.ToLower() == "shipto")
                            _mappedGe.ShipToAddrLine1 = Methods.SafeString(value);
                        else
                            _mappedGe.BillToAddrLine1 = Methods.SafeString(value);
                    }
                    else if (property.Name.ToLower() == "line2")
                    {
                        addressRecord.SetValue("Line2", value);
                        if (prefix.ToLower() == "shipto")
                            _mappedGe.ShipToAddrLine2 = Methods.SafeString(value);
                        else
                            _mappedGe.BillToAddrLine2 = Methods.SafeString(value);
                    }
                    else if (property.Name.ToLower() == "city")
                    {
                        addressRecord.SetValue("City", value);
                        if (prefix.ToLower() == "shipto")
                            _mappedGe.ShipToCity = Methods.SafeString(value);
                        else
                            _mappedGe.BillToCity = Methods.SafeString(value);
                    }
                    else if (property.Name.ToLower() == "stateprovince")
                    {
                        addressRecord.SetValue("stateprovince", value);
                        if (prefix.ToLower() == "shipto")
                        {
                            _mappedGe.ShipToState = Methods.SafeString(value);
                            // The Ship To state is written both through the typed property and by
                            // field name.
                            _mappedGe.SetValue("shiptostate", value);
                        }
                        else
                            _mappedGe.BillToState = Methods.SafeString(value);
                    }
                    else if (property.Name.ToLower() == "postalcode")
                    {
                        addressRecord.SetValue("postalcode", value);
                        if (prefix.ToLower() == "shipto")
                            _mappedGe.ShipToZipCode = Methods.SafeString(value);
                        else
                            _mappedGe.BillToZipCode = Methods.SafeString(value);
                    }
                    else if (property.Name.ToLower() == "country")
                    {
                        // Looked up by country name: an empty name gives -1, and a name with no
                        // match throws, which aborts the whole Run.
                        var CountryCodeID = GetCountryCodeIDByName(Methods.SafeString(value));
                        // The ID goes to the address record as a long and to the order through
                        // SafeInt, which gives 0 if the value does not fit in Int32.
                        addressRecord.SetValue("countrycodeid", CountryCodeID);
                        if (prefix.ToLower() == "shipto")
                            _mappedGe.ShipToCountryCodeID = Methods.SafeInt(CountryCodeID);
                        else
                            _mappedGe.BillToCountryCodeID = Methods.SafeInt(CountryCodeID);
                    }
                }
            }

            return addressRecord;
        }
        /// <summary>
        /// Virtual so a subclass can supply a different list; by default it returns the public
        /// instance properties of the object's runtime type.
        /// </summary>
        protected virtual PropertyInfo[] GetClientPocoProperties()
        {
            return _clientPoco.GetType().GetProperties();
        }
        /// <summary>
        /// A null or empty name returns -1 without a query; otherwise the first column of the first
        /// row is parsed with long.Parse.
        /// </summary>
        protected virtual long GetCountryCodeIDByName(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
                return -1;


            // The country name is passed as a parameter, not concatenated into the SQL text.
            string SQL = "SELECT ID From vwCountries WHERE Country=@Country";

            object result = DataAction.ExecuteScalarParametrized(SQL, CommandType.Text,
                DataAction.GetDataParameter("@Country", countryName)
            );
            // A missing row throws with the name in the message; a non-numeric value would make
            // long.Parse throw instead.
            if (result == null)
                throw new Exception("No Country Name " + countryName + " found.");
            return long.Parse(result.ToString());
        }
    }
}
