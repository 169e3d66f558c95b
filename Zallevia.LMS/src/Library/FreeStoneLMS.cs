/*
 * Synchronizes the platform's products, order lines and persons with a remote learning management
 * system over REST, and turns completion payloads stored in integration logs into registration
 * updates and education units. Config must run first, because it loads the credentials, stored
 * procedure names and status mappings that the other methods read. Product and Order each build a
 * FreestoneClient per call, shape request dictionaries from stored procedure rows, and record the
 * remote IDs in integration mapping entities so that later calls can find them. Credit works in
 * the other direction: it resolves the payload's transaction ID through those mappings, then calls
 * UpdateClassRegistration, UpdateMeetingRegistration and CreateEducationUnitRecord in that order,
 * which share the order IDs Credit stores on the instance. Product, Order and Credit each report
 * through a ResponseBase whose message is left empty on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Zallevia.Applications.OrderEntry;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.ExceptionManagement;
using Zallevia.Integrations.Utilities;
using Zallevia.LMS.Classes;
using Zallevia.LMS.FreeStone;
using Zallevia.LMS.Utilities;

using RestSharp;

using Newtonsoft.Json;
namespace Zallevia.LMS.Library
{
    /// <summary>
    /// Learning management system adapter whose settings are filled by Config; creditorderID and
    /// creditorderDetailID carry state from Credit into the registration update methods.
    /// </summary>
    public class FreeStoneLMS : LearningManagementSystemBase
    {
        /// <summary>
        /// Base address handed, together with username and password, to each FreestoneClient built
        /// in Product and Order.
        /// </summary>
        public virtual string baseURL { get; set; }

        public virtual string username { get; set; }

        /// <summary>
        /// Read from the IntegrationSystem entity's IntegrationPassword field rather than from the
        /// attributes, see Config.
        /// </summary>
        public virtual string password { get; set; }
        /// <summary>
        /// Name of the stored procedure that returns the product columns posted with a new seminar
        /// topic; combined with the Products database in GetProductInformationFromProductID.
        /// </summary>
        public virtual string spProduct { get; set; }
        /// <summary>
        /// Stored procedure that returns the seminar fields for create or update; every column of
        /// its first row becomes a key of the request body.
        /// </summary>
        public virtual string spCourse { get; set; }
        /// <summary>
        /// Stored procedure that returns the customer fields; its column names become the keys sent
        /// to the customer endpoints.
        /// </summary>
        public virtual string spCustomer { get; set; }
        /// <summary>
        /// When true, the serialized REST request is kept in ResponseBase.request; otherwise that
        /// field is set to an empty string.
        /// </summary>
        public virtual bool debugMode { get; set; }
        /// <summary>
        /// Integration system record ID, used as the key when integration mappings are read or
        /// written.
        /// </summary>
        public virtual long IntegrationSystem { get; set; }
        public virtual bool useOrders { get; set; }
        public virtual bool createEducationUnit { get; set; }
        /// <summary>
        /// Maps the product row's medium_id value to the remote medium ID; a value with no entry is
        /// sent as null.
        /// </summary>
        public virtual Dictionary<string, string> mediumMappings { get; set; }
        /// <summary>
        /// Completion statuses for which CreateEducationUnitRecord writes an education unit;
        /// compared exactly, without trimming.
        /// </summary>
        public virtual List<string> createEducationUnitStatuses { get; set; }
        /// <summary>
        /// Maps an incoming completion status to the class registration Status; a status missing
        /// from the map makes UpdateClassRegistration fail, while an empty mapped value leaves the
        /// stored status as it is.
        /// </summary>
        public virtual Dictionary<string, string> classStatusMappings { get; set; }
        /// <summary>
        /// Maps an incoming completion status to the meeting registration StatusID, with the same
        /// missing-key and empty-value rules as classStatusMappings.
        /// </summary>
        public virtual Dictionary<string, string> meetingStatusMappings { get; set; }
        /// <summary>
        /// Order ID set by Credit just before the registration updates, which load the order
        /// through it.
        /// </summary>
        public virtual Int32 creditorderID { get; set; }
        /// <summary>
        /// Order line ID set alongside creditorderID and used to find the line inside the loaded
        /// order.
        /// </summary>
        public virtual Int32 creditorderDetailID { get; set; }

        public FreeStoneLMS() : base()
        {

        }

        #region Config
        /// <summary>
        /// Reads the attributes collection after the base configuration has run. URL, username, the
        /// three stored procedure names, debugMode and createEducationUnit are read by key
        /// directly, while the mapping attributes are optional and their properties stay unset when
        /// absent.
        /// </summary>
        public override void Config(ZalleviaApplication ZalleviaApplication, long IntegrationSystemID)
        {
            base.Config(ZalleviaApplication, IntegrationSystemID);
            this.IntegrationSystem = IntegrationSystemID;

            baseURL = attributes["URL"];

            this.username = this.attributes["username"];
            this.spProduct = this.attributes["spForProduct"];
            this.spCourse = this.attributes["spForCourse"];
            this.spCustomer = this.attributes["spForCustomer"];
            this.debugMode = Methods.SafeBool(attributes["debugMode"]);
            this.createEducationUnit = Methods.SafeBool(this.attributes["createEducationUnit"]);

            // The password comes from the integration system record itself, so it is not held
            // among the attributes.
            ZalleviaGenericEntityBase IntegrationSystemInstance = this.Application.GetEntityObject("IntegrationSystem", IntegrationSystemID);
            this.password = Methods.SafeString(IntegrationSystemInstance.GetValue("IntegrationPassword"));

            string attrValue = null;
            // Each optional mapping attribute is parsed by Helpers.BreakDownMappings; attrValue is
            // reset to null between lookups.
            if (this.attributes.TryGetValue("mediumMappings", out attrValue))
            {
                this.mediumMappings = Helpers.BreakDownMappings(attrValue);
            }
            attrValue = null;
            if (this.attributes.TryGetValue("classStatusMappings", out attrValue))
            {
                classStatusMappings = Helpers.BreakDownMappings(attrValue);
            }
            attrValue = null;
            if (this.attributes.TryGetValue("meetingStatusMappings", out attrValue))
            {
                meetingStatusMappings = Helpers.BreakDownMappings(attrValue);
            }
            attrValue = null;
            if (this.attributes.TryGetValue("createEducationUnitStatus", out attrValue))
            {
                // Split on commas with no trimming, so 'Passed, Completed' yields 'Passed' and '
                // Completed', and the second would not match a status of 'Completed'.
                this.createEducationUnitStatuses = attrValue.Split(',').ToList();
            }
        }
        #endregion

        #region Product
        /// <summary>
        /// Creates or updates the remote seminar for a product. An update puts the seminar under
        /// the remote ID stored in the product's integration mapping; a create posts the seminar,
        /// reloads the full seminar topic, then posts the product linked to that topic.
        /// </summary>
        public override ResponseBase Product(int productId, string type)
        {
            FreestoneClient freestoneClient = new FreestoneClient(baseURL, username, password);
            Dictionary<string, object> course = new Dictionary<string, object>();
            bool create = true;
            DataRow course_row;
            IRestResponse response;
            ResponseBase responseBase;

            // Only an exact, case-sensitive match with the ProductUpdate name switches to update;
            // every other value falls through to create.
            if (type.Equals(Utilities.Type.ProductUpdate.ToString()))
            {
                create = false;
            }

            // The create flag is passed through to the seminar stored procedure; only the first
            // row is read, so an empty result throws when indexed.
            DataTable courseTable = GetSeminarInformationFromProductID(productId, create);
            course_row = courseTable.Rows[0];

            // Boolean columns keep their type so they serialize as JSON true or false, and a
            // DBNull in one makes Convert.ToBoolean throw; every other column is sent as its
            // string form, with DBNull becoming an empty string.
            foreach (DataColumn column in courseTable.Columns)
            {
                if (column.DataType == System.Type.GetType("System.Boolean"))
                {
                    course[column.ColumnName] = Convert.ToBoolean(course_row[column]);
                }
                else
                {
                    course[column.ColumnName] = course_row[column].ToString();
                }
            }

            if (!create)
            {
                // The ID key is added after the stored procedure columns, so it replaces any ID
                // column the procedure returned with the mapped remote seminar ID.
                course["ID"] = Helpers.GetIntegrationMapping(Application, DataAction, IntegrationSystem, Application.GetEntityID("Products"), productId).GetValue("IntegrationRecordID").ToString();
                response = freestoneClient.SeminarPut(course);
            }
            else
            {
                response = freestoneClient.SeminarPost(course);
            }

            responseBase = new ResponseBase();
            
            // With debugMode the RestSharp request is serialized by Helpers.GetXMLFromObject; the
            // later calls in the create path do not refresh it, so it holds the first seminar
            // request.
            if (this.debugMode)
            {
                responseBase.request = Helpers.GetXMLFromObject(response.Request);
            }
            else
            {
                responseBase.request = string.Empty;
            }

            // An update succeeds only on 204 No Content and a create continues only on 201
            // Created; any other status copies the raw response body into message.
            if (!create)
            {
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    responseBase.success = true;
                }
                else
                {
                    responseBase.message = response.Content;
                }
            }
            else
            {
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    Dictionary<string, object> topicInput = new Dictionary<string, object>();
                    // Now get the Full seminar, with its ID
                    Dictionary<string, object> deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                    // The ID from the creation response is kept as the external ID; the topic_id
                    // sent with the product is instead the ID of the full seminar topic fetched
                    // next.
                    object seminarTopicID = deserializedResponse["ID"];
                    response = freestoneClient.FullSeminarTopicGet(seminarTopicID.ToString());
                    deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);

                    topicInput["topic_id"] = deserializedResponse["ID"].ToString();
                    DataTable productTable = GetProductInformationFromProductID(productId);
                    DataRow product_row = productTable.Rows[0];

                    foreach (DataColumn column in productTable.Columns)
                    {
                        // medium_id is translated through mediumMappings; with a mapping from '3'
                        // to '12', a row value of 3 is sent as '12', and an unmapped value leaves
                        // mediumID null.
                        if (column.ColumnName == "medium_id")
                        {
                            string mediumID;
                            this.mediumMappings.TryGetValue(product_row[column].ToString(), out mediumID);
                            topicInput[column.ColumnName] = mediumID;
                        }
                        else if (column.DataType == System.Type.GetType("System.Boolean"))
                        {
                            topicInput[column.ColumnName] = Convert.ToBoolean(product_row[column]);
                        }
                        else
                        {
                            topicInput[column.ColumnName] = product_row[column].ToString();
                        }
                    }

                    // The product body carries topic_id plus every column of the product stored
                    // procedure.
                    response = freestoneClient.ProductPost(topicInput);

                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        // The seminar topic ID from the first response becomes externalID.
                        responseBase.success = true;
                        
                        // set external ID to seminar topic ID
                        responseBase.externalID = seminarTopicID.ToString();
                    }
                    else
                    {
                        responseBase.message = response.Content;
                    }
                }
                else
                {
                    responseBase.message = response.Content;
                }
            }

            return responseBase;
        }

        /// <summary>
        /// Runs the spCourse procedure in the Products database, addressed as database..procedure
        /// so the default schema applies, with the product ID and the create flag.
        /// </summary>
        public virtual DataTable GetSeminarInformationFromProductID(Int64 ProductID, bool Create)
        {
            string CMD = Application.GetEntityBaseDatabase("Products") + ".." + spCourse;
            IDataParameter[] arrParams = new IDataParameter[2];
            arrParams[0] = DataAction.GetDataParameter("ID", System.Data.SqlDbType.BigInt, ProductID);
            arrParams[1] = DataAction.GetDataParameter("Create", System.Data.SqlDbType.Bit, Create);

            return DataAction.GetDataTableParametrized(CMD, CommandType.StoredProcedure, arrParams);
        }

        /// <summary>
        /// Runs spProduct with only the product ID; Product reads the first row.
        /// </summary>
        public virtual DataTable GetProductInformationFromProductID(Int64 ProductID)
        {
            string CMD = Application.GetEntityBaseDatabase("Products") + ".." + spProduct;
            IDataParameter[] arrParams = new IDataParameter[1];
            arrParams[0] = DataAction.GetDataParameter("ID", System.Data.SqlDbType.BigInt, ProductID);
            return DataAction.GetDataTableParametrized(CMD, CommandType.StoredProcedure, arrParams);
        }
        #endregion

        #region Order
        /// <summary>
        /// Sends one order line to the remote system. Subscribe makes sure the person exists
        /// remotely as a customer, creating or updating them, and then posts an external order; any
        /// other type revokes the remote order of the line this one came from. Both paths stop when
        /// the line already has an integration mapping, and both save a mapping on success, so a
        /// repeated call does not send the line twice.
        /// </summary>
        public override ResponseBase Order(int orderId, int orderLineId, string type)
        {
            FreestoneClient freestoneClient = new FreestoneClient(baseURL, username, password);
            ZalleviaGenericEntityBase order = Application.GetEntityObject("Orders", orderId);
            IRestResponse response;

            // Only the first row is used, for ProductID in the subscribe path and
            // OriginalOrderDetailID in the revoke path.
            DataTable orderLines = GetOrderLinesFomOrderLineID(orderLineId);
            DataRow orderLine_row = orderLines.Rows[0];

            // A RecordID below 1 means the line has no mapping yet; this same entity object is
            // filled and saved once the remote call works.
            ZalleviaGenericEntityBase geIntegrationMapping = Helpers.GetIntegrationMapping(Application, DataAction, IntegrationSystem, Application.GetEntityID("OrderLines"), orderLineId);
            ResponseBase responseBase = new ResponseBase();

            // The type is compared exactly with the Subscribe name; every other value takes the
            // revoke branch below.
            if (type.Equals(Utilities.Type.Subscribe.ToString()))
            {
                if (geIntegrationMapping.RecordID < 1)
                {
                    DataTable dtLMSData = GetLMSInformationFromOrderLineID(orderLineId);
                    string externaluserid = "";
                    if (dtLMSData != null && dtLMSData.Rows != null && dtLMSData.Rows.Count > 0)
                    {
                        // A blank PersonEmail ends the call with an error message before any
                        // request is made.
                        if (!string.IsNullOrEmpty(dtLMSData.Rows[0]["PersonEmail"].ToString()))
                        {
                            Dictionary<string, object> customer = new Dictionary<string, object>();
                            ZalleviaGenericEntityBase person = Application.GetEntityObject("Persons", Methods.SafeLong(dtLMSData.Rows[0]["PersonID"].ToString()));
                            
                            // The PersonID is put into extraData before any request, so it is
                            // returned even when a later step fails.
                            responseBase.extraData.Add("PersonID", person.RecordID.ToString());
                            bool isAdd = false;
                            string existingEmailInStore = "";
                            ZalleviaGenericEntityBase personIntegrationMapping = Helpers.GetIntegrationMapping(Application, DataAction, IntegrationSystem, Application.GetEntityID("Persons"), person.RecordID);
                            
                            // No mapping for the person means a new customer; otherwise the mapped
                            // remote ID goes into the customer body as ID.
                            if (personIntegrationMapping.RecordID <= 0)
                            {
                                isAdd = true;
                            }
                            else
                            {
                                customer["ID"] = personIntegrationMapping.GetValue("IntegrationRecordID").ToString();
                            }

                            if (!isAdd)
                            {
                                // Looks the customer up by the platform person ID, not by the
                                // mapped remote ID, to learn the email currently stored remotely.
                                response = freestoneClient.CustomerByExternalIdGet(person.RecordID.ToString());
                                if (this.debugMode)
                                {
                                    responseBase.request = Helpers.GetXMLFromObject(response.Request);
                                }
                                else
                                {
                                    responseBase.request = string.Empty;
                                }

                                // Any status other than 200 sets message, and the empty-message
                                // check below then skips every later request.
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    Dictionary<string, object> deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                                    existingEmailInStore = deserializedResponse["email"].ToString();
                                }
                                else
                                {
                                    responseBase.message = response.Content;
                                }
                            }

                            // message doubles as the failure flag: each step from here runs only
                            // while it is still empty.
                            if (string.IsNullOrEmpty(responseBase.message))
                            {
                                // The customer row is read after the ID was set above, so an ID
                                // column returned by the procedure would overwrite the mapped
                                // remote ID.
                                DataTable dtCustomer = GetCustomerInformationFromPersonID(Methods.SafeLong(dtLMSData.Rows[0]["PersonID"]), isAdd);
                                DataRow personRows = dtCustomer.Rows[0];
                                foreach (DataColumn column in dtCustomer.Columns)
                                {
                                    if (column.DataType == System.Type.GetType("System.Boolean"))
                                    {
                                        customer[column.ColumnName] = Convert.ToBoolean(personRows[column]);
                                    }
                                    else
                                    {
                                        customer[column.ColumnName] = personRows[column].ToString();
                                    }
                                }

                                if (isAdd)
                                {
                                    // A new customer must come back as 201 Created; its returned
                                    // ID is then recorded against the person.
                                    response = freestoneClient.CustomerCreatePost(customer);
                                    if (this.debugMode)
                                    {
                                        responseBase.request = Helpers.GetXMLFromObject(response.Request);
                                    }
                                    else
                                    {
                                        responseBase.request = string.Empty;
                                    }

                                    if (response.StatusCode == HttpStatusCode.Created)
                                    {
                                        Dictionary<string, object> deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                                        object customerid = deserializedResponse["ID"];
                                        // Records the new remote customer ID against the person so
                                        // later subscriptions take the update path; _xLMSSkip is
                                        // set with SetAddValue on this mapping before Save.
                                        personIntegrationMapping.SetValue("IntegrationSystemID", this.IntegrationSystem);
                                        personIntegrationMapping.SetValue("LinkedEntityID", Application.GetEntityID("Persons"));
                                        personIntegrationMapping.SetValue("ZalleviaRecordID", dtLMSData.Rows[0]["PersonID"]);
                                        personIntegrationMapping.SetValue("IntegrationRecordID", customerid.ToString());
                                        personIntegrationMapping.SetAddValue("_xLMSSkip", true);
                                        string cMessage = "";
                                        // A failed save builds the message from cMessage or, when
                                        // that is empty, from LastError, and the order post is
                                        // then skipped.
                                        if (!personIntegrationMapping.Save(false, ref cMessage))
                                        {
                                            //Error while Save
                                            string ErrorMsg = "Error while Save " + personIntegrationMapping.EntityName + " RecordID:" + personIntegrationMapping.RecordID + " Error:";
                                            if (string.IsNullOrEmpty(cMessage))
                                            {
                                                ErrorMsg += personIntegrationMapping.LastError;
                                            }
                                            else
                                            {
                                                ErrorMsg += cMessage;
                                            }
                                            responseBase.message = ErrorMsg;
                                        }
                                        else
                                        {
                                            externaluserid = customerid.ToString();
                                        }
                                    }
                                    else
                                    {
                                        responseBase.message = response.Content;
                                    }
                                }
                                else
                                {
                                    // The email key is removed from the update when its value
                                    // equals the one stored remotely; when they differ, the new
                                    // value is sent. The comparison is exact and case-sensitive.
                                    if (customer.TryGetValue("email", out var email) && customer["email"].ToString() == existingEmailInStore)
                                    {
                                        customer.Remove("email");
                                    }

                                    // The body carries the mapped remote ID set earlier; success
                                    // is 204 No Content.
                                    response = freestoneClient.CustomerUpdatePut(customer);
                                    if (this.debugMode)
                                    {
                                        responseBase.request = Helpers.GetXMLFromObject(response.Request);
                                    }
                                    else
                                    {
                                        responseBase.request = string.Empty;
                                    }

                                    if (response.StatusCode == HttpStatusCode.NoContent)
                                    {
                                        // On 204 the existing mapped remote ID becomes the user ID
                                        // for the order.
                                        externaluserid = personIntegrationMapping.GetValue("IntegrationRecordID").ToString();
                                    }
                                    else
                                    {
                                        responseBase.message = response.Content;
                                    }
                                }

                                // Reached only when customer creation or update left message
                                // empty, so externaluserid then holds the remote customer ID.
                                if (string.IsNullOrEmpty(responseBase.message))
                                {
                                    // The platform ProductID from the order line row is sent as
                                    // the product reference.
                                    response = freestoneClient.ExternalOrderPost(externaluserid, Methods.SafeString(orderLine_row["ProductID"]));
                                    if (this.debugMode)
                                    {
                                        responseBase.request = Helpers.GetXMLFromObject(response.Request);
                                    }
                                    else
                                    {
                                        responseBase.request = string.Empty;
                                    }

                                    // The external order call succeeds on 200, not 201.
                                    if (response.StatusCode == HttpStatusCode.OK)
                                    {
                                        // The body is unwrapped before parsing: a response of
                                        // "[{\"order_id\":\"12\"}]" loses its backslashes, then
                                        // its brackets, then its outer quotes, leaving
                                        // {"order_id":"12"}. Every backslash and square bracket in
                                        // the body is removed, not only the outer ones.
                                        Dictionary<string, object> deserializedResponse = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content.Replace("\\", "").Replace("[", "").Replace("]", "").Trim(new Char[] { '\"' }));

                                        geIntegrationMapping.SetValue("IntegrationSystemID", this.IntegrationSystem);
                                        geIntegrationMapping.SetValue("LinkedEntityID", Application.GetEntityID("OrderLines"));
                                        geIntegrationMapping.SetValue("ZalleviaRecordID", orderLineId);
                                        // The remote order_id becomes the line's
                                        // IntegrationRecordID; the revoke path later reads it
                                        // through OriginalOrderDetailID.
                                        geIntegrationMapping.SetValue("IntegrationRecordID", deserializedResponse["order_id"].ToString());
                                        geIntegrationMapping.SetAddValue("_xLMSSkip", true);
                                        string cMessage = "";
                                        if (!geIntegrationMapping.Save(false, ref cMessage))
                                        {
                                            //Error while Save
                                            string ErrorMsg = "Error while Save " + geIntegrationMapping.EntityName + " RecordID:" + geIntegrationMapping.RecordID + " Error:";
                                            if (string.IsNullOrEmpty(cMessage))
                                            {
                                                ErrorMsg += geIntegrationMapping.LastError;
                                            }
                                            else
                                            {
                                                ErrorMsg += cMessage;
                                            }
                                            responseBase.message = ErrorMsg;
                                        }
                                        else
                                        {
                                            responseBase.success = true;
                                        }
                                    }
                                    else
                                    {
                                        responseBase.message = response.Content;
                                    }
                                }
                            }
                        }
                        else
                        {
                            responseBase.message = "Email1 not exist for Person ID : " + dtLMSData.Rows[0]["PersonID"].ToString();
                        }
                    }
                    else
                    {
                        responseBase.message = "Unable to fetch Order Line Data";
                    }
                }
                else
                {
                    // A line that already has a mapping is reported and not resent.
                    responseBase.message = $"Order already sync, check Integration Record Mapping ID: {geIntegrationMapping.RecordID}";
                }
            }
            else
            {
                if (geIntegrationMapping.RecordID < 1)
                {
                    // The revoke target is found through the mapping of the original order line
                    // named by OriginalOrderDetailID, which the subscribe path saved.
                    ZalleviaGenericEntityBase geParentIntegrationMapping = Helpers.GetIntegrationMapping(Application, DataAction, IntegrationSystem, Application.GetEntityID("OrderLines"), Methods.SafeLong(orderLine_row["OriginalOrderDetailID"]));
                    if (geParentIntegrationMapping.RecordID > 0)
                    {
                        // The original line's remote order ID is revoked; success is 204 No
                        // Content.
                        response = freestoneClient.RevokeOrderPut(Methods.SafeString(geParentIntegrationMapping.GetValue("IntegrationRecordID")));
                        if (this.debugMode)
                        {
                            responseBase.request = Helpers.GetXMLFromObject(response.Request);
                        }
                        else
                        {
                            responseBase.request = string.Empty;
                        }

                        if (response.StatusCode == HttpStatusCode.NoContent)
                        {
                            // The revoking line is mapped to the same remote order ID, so a second
                            // call for this line stops at the already-synced check.
                            geIntegrationMapping.SetValue("IntegrationSystemID", this.IntegrationSystem);
                            geIntegrationMapping.SetValue("LinkedEntityID", Application.GetEntityID("OrderLines"));
                            geIntegrationMapping.SetValue("ZalleviaRecordID", orderLineId);
                            geIntegrationMapping.SetValue("IntegrationRecordID", Methods.SafeString(geParentIntegrationMapping.GetValue("IntegrationRecordID")));
                            geIntegrationMapping.SetAddValue("_xLMSSkip", true);
                            string cMessage = "";
                            if (!geIntegrationMapping.Save(false, ref cMessage))
                            {
                                //Error while Save
                                string ErrorMsg = "Error while Save " + geIntegrationMapping.EntityName + " RecordID:" + geIntegrationMapping.RecordID + " Error:";
                                if (string.IsNullOrEmpty(cMessage))
                                {
                                    ErrorMsg += geIntegrationMapping.LastError;
                                }
                                else
                                {
                                    ErrorMsg += cMessage;
                                }
                                responseBase.message = ErrorMsg;
                            }
                            else
                            {
                                responseBase.success = true;
                                // PersonID is added to extraData only after a successful save, and
                                // only if the LMS query returns a row.
                                DataTable dtLMSData = GetLMSInformationFromOrderLineID(orderLineId);
                                if (dtLMSData != null && dtLMSData.Rows != null && dtLMSData.Rows.Count > 0)
                                {
                                    responseBase.extraData.Add("PersonID", Methods.SafeString(dtLMSData.Rows[0]["PersonID"]));
                                }
                            }
                        }
                        else
                        {
                            responseBase.message = response.Content;
                        }
                    }
                    else
                    {
                        // When the original line was never sent, nothing is revoked and its order
                        // detail ID is reported.
                        responseBase.message = "Original Order Line not sync, check Order Detail ID: " + Methods.SafeString(orderLine_row["OriginalOrderDetailID"]);
                    }
                }
                else
                {
                    responseBase.message = $"Order already syncc,  check Integration Record Mapping ID: {geIntegrationMapping.RecordID}";
                }
            }

            return responseBase;
        }

        /// <summary>
        /// Runs spGetLMSInformationFromOrderLineID in the Orders database; callers read PersonID,
        /// PersonEmail, ProductID, OrderID, ID, RecordMappingID, ClassRegistration and
        /// MeetingRegistration from its first row.
        /// </summary>
        public virtual DataTable GetLMSInformationFromOrderLineID(long OrderDetailID)
        {
            string CMD = Application.GetEntityBaseDatabase("Orders") + "..spGetLMSInformationFromOrderLineID";
            IDataParameter[] arrParams = new IDataParameter[1];
            arrParams[0] = DataAction.GetDataParameter("OrderDetailID", System.Data.SqlDbType.BigInt, OrderDetailID);

            return DataAction.GetDataTableParametrized(CMD, CommandType.StoredProcedure, arrParams);
        }

        /// <summary>
        /// Runs spCustomer with the person ID and the add flag, which is true when the person has
        /// no mapping yet.
        /// </summary>
        public virtual DataTable GetCustomerInformationFromPersonID(Int64 PersonID, bool Create)
        {
            IDataParameter[] arrParams = new IDataParameter[2];
            string CMD = Application.GetEntityBaseDatabase("Persons") + ".." + spCustomer;
            arrParams[0] = DataAction.GetDataParameter("ID", System.Data.SqlDbType.BigInt, PersonID);
            arrParams[1] = DataAction.GetDataParameter("Create", System.Data.SqlDbType.Bit, Create);

            return DataAction.GetDataTableParametrized(CMD, CommandType.StoredProcedure, arrParams);
        }
        #endregion

        #region Credit
        /// <summary>
        /// Applies a completion payload stored in an integration log. The log's Request is parsed,
        /// the order line mapped to its TransactionID is located, a new interaction is saved with
        /// the payload and order details, and the log is saved as Pending. Class registration,
        /// meeting registration and education unit are then updated in that order, each step
        /// running only if the one before returned no error. Exceptions are published and their
        /// message returned.
        /// </summary>
        public override ResponseBase Credit(int integrationLogID)
        {
            ResponseBase responseObject = new ResponseBase();
            string interactionSaveError = string.Empty;

            try
            {
                #region Get Log Info
                ZalleviaGenericEntityBase integrationLog = Application.GetEntityObject("IntegrationLog", integrationLogID);
                int LogTypeID = Methods.SafeInt(integrationLog.GetValue("LogTypeID"));
                #endregion

                #region Save the interaction
                // Fetched with ID -1; it is saved below, and its RecordID is then used for the
                // duplicate check.
                ZalleviaGenericEntityBase interaction = Application.GetEntityObject("LearningManagementSystemInteractions", -1);

                string integrationLogRequest = Methods.SafeString(integrationLog.GetValue("Request"));
                responseObject.request = integrationLogRequest;
                // A payload that fails to parse throws and lands in the catch, with the log left
                // unchanged.
                DeserializerCreditClass deserialized = JsonConvert.DeserializeObject<DeserializerCreditClass>(integrationLogRequest);

                //get the order line mapped to the transaction ID
                ZalleviaGenericEntityBase orderLineMapping = Helpers.GetIntegrationMappingByIntegrationRecord(Application, DataAction, IntegrationSystem, Application.GetEntityID("OrderLines"), deserialized.TransactionID.ToString());

                // TransactionID, as a string, is matched through
                // Helpers.GetIntegrationMappingByIntegrationRecord against order line mappings; no
                // match ends with 'Record Mapping Not Found'.
                if (orderLineMapping.RecordID > 0)
                {
                    // ZalleviaRecordID of an order line mapping is the platform order line ID, as
                    // saved by Order.
                    DataTable orderdetails = GetLMSInformationFromOrderLineID(Methods.SafeLong(orderLineMapping.GetValue("ZalleviaRecordID")));

                    #region Save Learning Management System Interaction
                    SetInteractionGEFieldsFromParsedData(interaction, deserialized);
                    interaction.SetValue("OrderLineID", Methods.SafeLong(orderLineMapping.GetValue("ZalleviaRecordID")));
                    interaction.SetValue("IntegrationLog", integrationLogID);

                    if (orderdetails != null && orderdetails.Rows != null && orderdetails.Rows.Count > 0)
                    {
                        interaction.SetValue("ProductID", orderdetails.Rows[0]["ProductID"]);
                        interaction.SetValue("PersonID", orderdetails.Rows[0]["PersonID"]);
                        interaction.SetValue("OrderID", orderdetails.Rows[0]["OrderID"]);
                        interaction.SetValue("RecordMappingID", orderdetails.Rows[0]["RecordMappingID"]);
                        interaction.SetValue("ClassRegistration", orderdetails.Rows[0]["ClassRegistration"]);
                        interaction.SetValue("MeetingRegistration", orderdetails.Rows[0]["MeetingRegistration"]);
                        // The log is linked to the person and stamped with the receive time and
                        // Pending status; nothing later in this method moves it out of Pending.
                        integrationLog.SetValue("LinkedEntityRecordID", orderdetails.Rows[0]["PersonID"]);
                        integrationLog.SetValue("DateResponseReceived", DateTime.Now);
                        integrationLog.SetValue("Status", Utilities.Status.Pending.ToString());

                        // The interaction is saved first; if the log save then fails, the message
                        // quotes the interaction's RecordID. Both saves share
                        // interactionSaveError.
                        if (interaction.Save(false, ref interactionSaveError))
                        {
                            if (integrationLog.Save(false, ref interactionSaveError))
                            {
                                int ClassRegistrationID = Methods.SafeInt(orderdetails.Rows[0]["ClassRegistration"]);
                                int MeetingRegistrationID = Methods.SafeInt(orderdetails.Rows[0]["MeetingRegistration"]);
                                int PersonID = Methods.SafeInt(orderdetails.Rows[0]["PersonID"]);
                                // These instance fields must be set before the update methods run,
                                // because those methods load the order and line through them.
                                creditorderID = Methods.SafeInt(orderdetails.Rows[0]["OrderID"]);
                                creditorderDetailID = Methods.SafeInt(orderdetails.Rows[0]["ID"]);

                                string errorMessage = UpdateClassRegistration(interaction, PersonID, ClassRegistrationID);

                                if (string.IsNullOrEmpty(errorMessage))
                                {
                                    errorMessage = UpdateMeetingRegistration(interaction, PersonID, MeetingRegistrationID, ClassRegistrationID);

                                    if (string.IsNullOrEmpty(errorMessage))
                                    {
                                        // useOrders is passed as true here, and LogTypeID from the
                                        // log feeds the duplicate check.
                                        errorMessage = CreateEducationUnitRecord(interaction, PersonID, MeetingRegistrationID, ClassRegistrationID, true, LogTypeID);

                                        if (string.IsNullOrEmpty(errorMessage))
                                        {
                                            // At this point we're done!
                                            responseObject.success = true;
                                        }
                                        else
                                        {
                                            responseObject.message = errorMessage;
                                        }
                                    }
                                    else
                                    {
                                        responseObject.message = errorMessage;
                                    }
                                }
                                else
                                {
                                    responseObject.message = errorMessage;
                                }
                            }
                            else
                            {
                                responseObject.message = string.Format("Failed to save integration log record after saving LMS interaction ID: {0}. Error: {1}", interaction.RecordID, interactionSaveError);
                            }
                        }
                        else
                        {
                            responseObject.message = "Failed to save interaction record after parsing payload. Error: " + interactionSaveError;
                        }
                    }
                    #endregion
                    else
                    {
                        // Without order details the log is marked Error with a manual-intervention
                        // message; the save result is not checked, and the same text is returned.
                        integrationLog.SetValue("Status", Utilities.Status.Error.ToString());
                        integrationLog.SetValue("Response", string.Format("Failed to grab data for transaction ID (order line ID) {0}. Manual intervention will be required.", deserialized.TransactionID));
                        integrationLog.Save(false, ref interactionSaveError);
                        responseObject.message = Methods.SafeString(integrationLog.GetValue("Response"));
                    }
                }
                else
                {
                    responseObject.message = "Record Mapping Not Found";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including a failed parse or a missing column, is published
                // through ExceptionManager, and its message is returned instead of thrown.
                responseObject.message = ex.Message;
                ExceptionManager.Publish(ex);
            }

            return responseObject;
        }

        /// <summary>
        /// Copies the five payload values onto the interaction; TransactionID is not stored here,
        /// since Credit sets the order line link separately.
        /// </summary>
        public virtual void SetInteractionGEFieldsFromParsedData(ZalleviaGenericEntityBase interactionGE, DeserializerCreditClass parsedData)
        {
            interactionGE.SetValue("CompletionStatus", parsedData.CompletionStatus);
            interactionGE.SetValue("CompletionDate", parsedData.CompletionDate);
            interactionGE.SetValue("Score", parsedData.Score);
            interactionGE.SetValue("CreditValue", parsedData.CreditValue);
            interactionGE.SetValue("CreditType", parsedData.CreditType);
        }

        /// <summary>
        /// Writes an education unit when createEducationUnit is on and the completion status is in
        /// createEducationUnitStatuses, reusing any unit the duplicate check finds, and then links
        /// the unit to the interaction. Returns an empty string on success or when nothing applies.
        /// </summary>
        public override string CreateEducationUnitRecord(ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID, bool useOrders, int LogTypeID)
        {
            string errorMessage = string.Empty;
            // CreditValue becomes the unit count, and Score is copied when the field exists.
            decimal EducationUnits = Methods.SafeDecimal(interactionGE.GetValue("CreditValue"));
            decimal Score = Methods.SafeDecimal(interactionGE.GetValue("Score"));
            string CompletionStatus = Methods.SafeString(interactionGE.GetValue("CompletionStatus"));

            // Both the flag and a listed status are needed; a status absent from the list returns
            // an empty string with nothing written.
            if (createEducationUnit && createEducationUnitStatuses.Contains(CompletionStatus))
            {
                int EducationUnitID = CheckIfLMSRequestHasAlreadyBeenProcessed(interactionGE.RecordID, useOrders, LogTypeID);

                // A unit is saved when the check found none, or when it found one and the credit
                // value is positive. With a found ID of 42 and a credit of 0 the save is skipped,
                // but 42 is still linked to the interaction below.
                if (EducationUnitID <= 0 || EducationUnitID > 0 && EducationUnits > 0)
                {
                    ZalleviaGenericEntityBase eduUnitGE = Application.GetEntityObject("Education Units", EducationUnitID);
                    eduUnitGE.SetValue("PersonID", PersonID);
                    // Status is always Approved and Source is always External;
                    // ExternalSourceDescription keeps the raw completion status.
                    eduUnitGE.SetValue("Status", "Approved");
                    eduUnitGE.SetValue("EducationUnits", EducationUnits);
                    eduUnitGE.SetValue("OrderMeetingDetailID", MeetingRegistrationID);
                    eduUnitGE.SetValue("ClassRegistrationID", ClassRegistrationID);
                    eduUnitGE.SetValue("Source", "External");
                    eduUnitGE.SetValue("ExternalSource", "FreeStone LMS");
                    eduUnitGE.SetValue("ExternalSourceDescription", CompletionStatus);
                    // Score is set only when IndexOf on the entity's Fields returns more than
                    // zero.
                    if (eduUnitGE.Fields.IndexOf("Score") > 0)
                    {
                        eduUnitGE.SetValue("Score", Score);
                    }
                    // On success EducationUnitID takes the saved RecordID, so a new unit is linked
                    // below; if the save fails, the ID keeps its earlier value.
                    if (eduUnitGE.Save(false, ref errorMessage))
                    {
                        EducationUnitID = Methods.SafeInt(eduUnitGE.RecordID);
                    }
                    else
                    {
                        errorMessage = "Failed to save Education Unit: " + errorMessage;
                    }
                }

                // A positive ID, new or found, is written to the interaction's EducationUnit
                // field, and the interaction is saved again.
                if (EducationUnitID > 0)
                {
                    interactionGE.SetValue("EducationUnit", EducationUnitID);
                    if (!interactionGE.Save(false, ref errorMessage))
                    {
                        errorMessage = string.Format("Failed to set Education Unit ID '{0}' on Interaction Record: {1}", EducationUnitID, errorMessage);
                    }
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Updates the class registration behind the credited order line: it maps the completion
        /// status, then sets status, score and completion date on the line's extended entity and
        /// saves the order. Does nothing for a ClassRegistrationID of 0 or less.
        /// </summary>
        public override string UpdateClassRegistration(ZalleviaGenericEntityBase interactionGE, int PersonID, int ClassRegistrationID)
        {
            string errorMessage = string.Empty;

            if (ClassRegistrationID > 0)
            {
                // The values are read back from the interaction saved by Credit rather than from
                // the payload.
                string CompletionStatus = Methods.SafeString(interactionGE.GetValue("CompletionStatus"));
                decimal Score = Methods.SafeDecimal(interactionGE.GetValue("Score"));
                DateTime CompletionDate = Methods.SafeDate(interactionGE.GetValue("CompletionDate"));

                // Verify we have a valid class registration status
                string mappedStatus;
                // An unmapped status fails before the order is loaded, so nothing is saved.
                if (!classStatusMappings.TryGetValue(CompletionStatus, out mappedStatus))
                {
                    errorMessage = "Invalid class registration status '" + CompletionStatus + "'. Check 'classStatusMappings' attribute in LMS record.";
                }
                else
                {
                    // Uses creditorderID and creditorderDetailID set by Credit, not the method
                    // parameters, to reach the registration.
                    ZalleviaGenericEntityBase order = Application.GetEntityObject("Orders", creditorderID);

                    // The line is found by ID in the order's OrderLines subtype and cast to
                    // OrderLinesEntity; its ExtendedOrderDetailEntity is the registration record.
                    OrderLinesEntity orderLines = (OrderLinesEntity)order.SubTypes["OrderLines"].Find("ID", creditorderDetailID);
                    ZalleviaGenericEntityBase classRegistrationGE = orderLines.ExtendedOrderDetailEntity;

                    if (!string.IsNullOrEmpty(mappedStatus))
                    {
                        classRegistrationGE.SetValue("Status", mappedStatus);
                    }

                    // A score of 0 and a date equal to DateTime.MinValue are treated as not
                    // provided and leave the stored values alone.
                    if (Score != 0)
                    {
                        classRegistrationGE.SetValue("Score", Score);
                    }

                    if (CompletionDate != DateTime.MinValue)
                    {
                        classRegistrationGE.SetValue("DateCompleted", CompletionDate);
                    }

                    // The change is saved through the parent order rather than through the
                    // registration entity itself.
                    if (!order.Save(false, ref errorMessage))
                    {
                        errorMessage = "Failed to save Order Class Registration: " + errorMessage;
                    }
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Same steps as UpdateClassRegistration for a meeting registration, writing StatusID and
        /// CompletionDate instead of Status and DateCompleted. It runs only when there is a meeting
        /// registration and no class registration, so a line with both is updated as a class
        /// registration only.
        /// </summary>
        public override string UpdateMeetingRegistration(ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID)
        {
            string errorMessage = string.Empty;

            if (MeetingRegistrationID > 0 && ClassRegistrationID <= 0)
            {
                string CompletionStatus = Methods.SafeString(interactionGE.GetValue("CompletionStatus"));
                decimal Score = Methods.SafeDecimal(interactionGE.GetValue("Score"));
                DateTime CompletionDate = Methods.SafeDate(interactionGE.GetValue("CompletionDate"));

                // Verify we have a valid meeting registration status
                string mappedStatus;
                // Uses meetingStatusMappings; an unmapped status fails before any save.
                if (!meetingStatusMappings.TryGetValue(CompletionStatus, out mappedStatus))
                {
                    errorMessage = "Invalid meeting registration status '" + CompletionStatus + "'. Check 'meetingStatusMappings' attribute in LMS record.";
                }
                else
                {
                    ZalleviaGenericEntityBase order = Application.GetEntityObject("Orders", creditorderID);

                    OrderLinesEntity orderLines = (OrderLinesEntity)order.SubTypes["OrderLines"].Find("ID", creditorderDetailID);
                    ZalleviaGenericEntityBase meetingRegistrationGE = orderLines.ExtendedOrderDetailEntity;

                    if (!string.IsNullOrEmpty(mappedStatus))
                    {
                        meetingRegistrationGE.SetValue("StatusID", mappedStatus);
                    }

                    if (Score != 0)
                    {
                        meetingRegistrationGE.SetValue("Score", Score);
                    }

                    if (CompletionDate != DateTime.MinValue)
                    {
                        meetingRegistrationGE.SetValue("CompletionDate", CompletionDate);
                    }

                    if (!order.Save(false, ref errorMessage))
                    {
                        errorMessage = "Failed to save Order Meeting Registration Save: " + errorMessage;
                    }
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Runs spCheckIfLMSRequestHasAlreadyBeenProcessed and returns its scalar as an int through
        /// Methods.SafeInt; CreateEducationUnitRecord treats a positive result as an existing
        /// education unit ID.
        /// </summary>
        public virtual int CheckIfLMSRequestHasAlreadyBeenProcessed(long LMSInteractionID, bool UseOrders, int LogTypeID)
        {
            string CMD = Application.GetEntityBaseDatabase("Orders") + "..spCheckIfLMSRequestHasAlreadyBeenProcessed";
            IDataParameter[] Parameters = new IDataParameter[3];
            Parameters[0] = DataAction.GetDataParameter("LMSInteractionID", SqlDbType.BigInt, LMSInteractionID);
            Parameters[1] = DataAction.GetDataParameter("UseOrders", SqlDbType.Bit, UseOrders);
            Parameters[2] = DataAction.GetDataParameter("LogTypeID", SqlDbType.Int, LogTypeID);

            return Methods.SafeInt(DataAction.ExecuteScalarParametrized(CMD, CommandType.StoredProcedure, Parameters));
        }

        /// <summary>
        /// Runs spGetLMSOrderLineDetails for one order line; Order reads ProductID and
        /// OriginalOrderDetailID from the first row.
        /// </summary>
        public virtual DataTable GetOrderLinesFomOrderLineID(long OrderLineID)
        {
            string CMD = Application.GetEntityBaseDatabase("Orders") + "..spGetLMSOrderLineDetails";
            IDataParameter[] arrParams = new IDataParameter[1];
            arrParams[0] = DataAction.GetDataParameter("OrderLineID", System.Data.SqlDbType.BigInt, OrderLineID);

            return DataAction.GetDataTableParametrized(CMD, CommandType.StoredProcedure, arrParams);
        }

        /// <summary>
        /// Shape of the completion payload. The payload's TransactionID must be the platform order ID.
        /// </summary>
        public class DeserializerCreditClass
        {
            /// <summary>
            /// Credit converts this to a string and looks up the order line mapping with it.
            /// </summary>
            public int TransactionID;
            public string CompletionStatus;
            /// <summary>
            /// A non-nullable DateTime, so Json.NET fails the whole parse when the value is null or
            /// can't be read as a date.
            /// </summary>
            public DateTime CompletionDate;
            public string CreditType;
            /// <summary>
            /// UpdateClassRegistration and UpdateMeetingRegistration skip a zero Score, and
            /// CreateEducationUnitRecord writes CreditValue as EducationUnits.
            /// </summary>
            public decimal Score;
            public decimal CreditValue;
        }
        #endregion
    }
}
