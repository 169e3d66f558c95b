/*
 * Connects the application to the CrowdWisdom LMS service proxy and handles completion callbacks.
 * Config reads the integration attributes and stored password, builds the mapping tables and
 * creates the proxy. Product and Order each authenticate first, build a productRecord or
 * checkoutRecord from entity data, call the service, and classify the text result by whether it
 * contains "error" or "success". Credit turns a logged JSON completion payload into an interaction
 * record. In order mode it also resolves the order line through a stored procedure, updates the
 * class or meeting registration, and may then create an Education Unit. Credit writes
 * CreditOrderID and CreditOrderDetailID, which the registration update methods read, so those
 * updates depend on Credit running first.
 */
using System;
using System.Linq;

namespace Zallevia.LMS.Library
{

    public class CrowdWisdomLMS : Classes.LearningManagementSystemBase
    {
        public virtual string baseURL { get; set; }
        public virtual string username { get; set; }
        public virtual string password { get; set; }
        /// <summary>
        /// Sent with every service call alongside token.
        /// </summary>
        public virtual string systemId { get; set; }
        /// <summary>
        /// Session token from the last Authenticate call, passed by Product and Order to the
        /// service. An error result is stored here too.
        /// </summary>
        public virtual string token { get; set; }
        /// <summary>
        /// When true, Product and Order serialize the outgoing record to XML into
        /// ResponseBase.request.
        /// </summary>
        public virtual bool debugMode { get; set; }
        /// <summary>
        /// Selects how Credit reads the payload. False takes PersonID and ProductID straight from
        /// it; true resolves them from TransactionID as an order line.
        /// </summary>
        public virtual bool useOrders { get; set; }
        /// <summary>
        /// Instance state set by Credit in order mode and read by UpdateClassRegistration and
        /// UpdateMeetingRegistration to locate the order line.
        /// </summary>
        public virtual long CreditOrderID { get; set; }
        public virtual int CreditOrderDetailID { get; set; }
        /// <summary>
        /// Together with createEducationUnitStatuses, decides whether CreateEducationUnitRecord
        /// does anything.
        /// </summary>
        public virtual bool createEducationUnit { get; set; }
        /// <summary>
        /// Created in Config, so every service operation needs Config to have run first.
        /// </summary>
        public virtual Zallevia.LMS.Services.IntegrationServiceService crowdWisdomConnection { get; set; }
        /// <summary>
        /// Maps a product's ProductType value to a productType enum name. Unmatched or unparsable
        /// types stay Package.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<string, string> productTypeMappings { get; set; }
        /// <summary>
        /// Maps a completion status to a class registration status. A key whose mapped value is
        /// empty is accepted but changes no status.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<string, string> classStatusMappings { get; set; }
        public virtual System.Collections.Generic.Dictionary<string, string> meetingStatusMappings { get; set; }
        /// <summary>
        /// Completion statuses that trigger Education Unit creation. The attribute is split on
        /// commas without trimming, so "A, B" yields "A" and " B".
        /// </summary>
        public virtual System.Collections.Generic.List<string> createEducationUnitStatuses { get; set; }

        public CrowdWisdomLMS() : base()
        {

        }

        public override void Config(Zallevia.Framework.Application.ZalleviaApplication ZalleviaApplication, long IntegrationSystemID)
        {
            // Base configuration runs before any attribute is read below.
            base.Config(ZalleviaApplication, IntegrationSystemID);

            // The errorListSP attribute names the stored procedure whose Name and Value columns
            // become the lookup used by GetErrorMessage.
            errorList = GetLMSErrors(attributes["errorListSP"], "Name", "Value");
            baseURL = attributes["URL"];
            username = attributes["username"];
            systemId = attributes["systemId"];
            debugMode = Zallevia.Integrations.Utilities.Methods.SafeBool(attributes["debugMode"]);
            useOrders = Zallevia.Integrations.Utilities.Methods.SafeBool(attributes["useOrders"]);
            createEducationUnit = Zallevia.Integrations.Utilities.Methods.SafeBool(attributes["createEducationUnit"]);
            Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase integrationSystemGE = Application.GetEntityObject("IntegrationSystem", IntegrationSystemID);
            // The password comes from the IntegrationSystem entity's IntegrationPassword field,
            // not from the attributes.
            password = Zallevia.Integrations.Utilities.Methods.SafeString(integrationSystemGE.GetValue("IntegrationPassword"));

            string mappings;
            // The result goes to BreakDownMappings even when the attribute is absent, in which
            // case mappings is null.
            attributes.TryGetValue("productTypeMappings", out mappings);
            productTypeMappings = Zallevia.Integrations.Utilities.Helpers.BreakDownMappings(mappings);

            mappings = null;
            // These optional mappings stay null when their attribute is absent.
            if(attributes.TryGetValue("classStatusMappings", out mappings))
            {
                classStatusMappings = Zallevia.Integrations.Utilities.Helpers.BreakDownMappings(mappings);
            }

            mappings = null;
            if(attributes.TryGetValue("meetingStatusMappings", out mappings))
            {
                meetingStatusMappings = Zallevia.Integrations.Utilities.Helpers.BreakDownMappings(mappings);
            }

            mappings = null;
            if (attributes.TryGetValue("createEducationUnitStatus", out mappings))
            {
                createEducationUnitStatuses = mappings.Split(',').ToList();
            }

            // ServicePointManager is process-wide, so this sets TLS 1.2 for HTTP connections the
            // process opens afterwards, not just this integration's.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            crowdWisdomConnection = new LMS.Services.IntegrationServiceService();
            // The proxy only receives the URL here; credentials are sent per operation through
            // Authenticate.
            crowdWisdomConnection.Url = baseURL;
        }

        public virtual Zallevia.LMS.Classes.ResponseBase Authenticate()
        {
            // diConnect returns either a token or an error string. Any result containing "error"
            // counts as a failure.
            token = crowdWisdomConnection.diConnect(username, password, systemId);

            if (token.Contains("error"))
            {
                // GetErrorMessage expands the raw result through errorList into the failure
                // message.
                return new Classes.ResponseBase(false, GetErrorMessage(token), string.Empty);
            }

            return new Classes.ResponseBase(true, string.Empty, string.Empty);
        }

        public override Zallevia.LMS.Classes.ResponseBase Product(int productId, string type)
        {
            Classes.ResponseBase responseBase = new LMS.Classes.ResponseBase();
            // Every operation authenticates again, so a fresh token is used for each publish or
            // subscription call.
            Classes.ResponseBase authResponse = Authenticate();

            if(authResponse.success)
            {
                Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase productGE = Application.GetEntityObject("Products", productId);
                Services.productRecord productRecord = CreateUpdateProductRecord(productGE, type);
                // The same publishProduct call serves every type; type only changes how the record
                // is built.
                string result = crowdWisdomConnection.publishProduct(systemId, token, productRecord);

                if(debugMode)
                {
                    responseBase.request = Zallevia.Integrations.Utilities.Helpers.GetXMLFromObject(productRecord);
                }
                else
                {
                    responseBase.request = string.Empty;
                }

                // "error" is tested before "success", so a result containing both is a failure. A
                // result containing neither leaves success false and the message empty.
                if (result.Contains("error"))
                {
                    responseBase.message = GetErrorMessage(result);
                } else if(result.Contains("success"))
                {
                    responseBase.success = true;
                    responseBase.message = result;
                    // externalID is the product's own RecordID, the same value sent as the
                    // record's id and code.
                    responseBase.externalID = Zallevia.Integrations.Utilities.Methods.SafeString(productGE.RecordID);
                }
            } else
            {
                responseBase.message = authResponse.message;
            }

            return responseBase;
        }

        public virtual Services.productRecord CreateUpdateProductRecord(Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase ProductGE, string type)
        {
            // Both id and code carry the product's RecordID.
            Services.productRecord productRecord = new Services.productRecord
            {
                id = Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.RecordID),
                code = Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.RecordID),
                name = Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.GetValue("Name")),
                description = Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.GetValue("Description"))
            };

            DateTime available = Zallevia.Integrations.Utilities.Methods.SafeDate(ProductGE.GetValue("DateAvailable"));
            // SafeDate returning DateTime.MinValue is treated as "no date", so startDateSpecified
            // stays false and no start date is sent.
            if(available != DateTime.MinValue)
            {
                productRecord.startDateSpecified = true;
                productRecord.startDate = available;
            }

            available = Zallevia.Integrations.Utilities.Methods.SafeDate(ProductGE.GetValue("AvailableUntil"));
            if(available != DateTime.MinValue)
            {
                productRecord.endDateSpecified = true;
                productRecord.endDate = available;
            } else
            {
                // Both branches set endDateSpecified, so an end date is always sent. Without
                // AvailableUntil it is 20 years from today, for example a product built today ends
                // on today's date 20 years later.
                productRecord.endDateSpecified = true;
                productRecord.endDate = DateTime.Today.AddYears(20);
            }

            // Each price flagged IsDefault overwrites the previous one, so with several defaults
            // the last in ProductPrices wins. With none, price stays unset. The currency is fixed
            // to USD.
            foreach(Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase productPriceGE in ProductGE.SubTypes["ProductPrices"])
            {
                if(Zallevia.Integrations.Utilities.Methods.SafeBool(productPriceGE.GetValue("IsDefault")))
                {
                    productRecord.price = new Services.price
                    {
                        currency = Services.currency.USD,
                        Value = Zallevia.Integrations.Utilities.Methods.SafeFloat(productPriceGE.GetValue("Price"))
                    };
                }
            }

            productRecord.searchable = true;
            productRecord.type = Services.productType.Package;
            productRecord.typeSpecified = true;

            Services.productType productTypeResult;
            // ProductType is looked up in productTypeMappings, and the mapped text is parsed
            // case-insensitively as a productType, so a mapping to "package" yields Package. If
            // either step fails, the Package default set above remains.
            if (productTypeMappings.ContainsKey(Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.GetValue("ProductType"))) &&
            Enum.TryParse(productTypeMappings[Zallevia.Integrations.Utilities.Methods.SafeString(ProductGE.GetValue("ProductType"))], true, out productTypeResult))
            {
                productRecord.type = productTypeResult;
            }

            // Updates return with status left at its default. Every other type sets status to
            // Available.
            if(type.Equals(Utilities.Type.ProductUpdate.ToString()))
            {
                return productRecord;
            }

            productRecord.status = Services.lifecycle.Available;
            return productRecord;
        }

        public override Zallevia.LMS.Classes.ResponseBase Order(int orderId, int orderLineId, string type)
        {
            Classes.ResponseBase responseBase = new LMS.Classes.ResponseBase();
            Classes.ResponseBase authResponse = Authenticate();

            if (authResponse.success)
            {
                string result;
                Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase orderGE = Application.GetEntityObject("Orders", orderId);
                // This is an empty array when the order line has no LMS data, and the service is
                // still called with it.
                Services.checkoutRecord[] checkout = CreateOrderRecord(orderGE, orderLineId, type);

                // Any type other than Subscribe takes the unsubscribe path.
                if(type.Equals(Utilities.Type.Subscribe.ToString()))
                {
                    // Only subscribe passes the order line ID as a separate argument; it also
                    // travels in each record's subscriptionId.
                    result = crowdWisdomConnection.subscribeNotification(systemId, Zallevia.Integrations.Utilities.Methods.SafeString(orderLineId), token, checkout);
                } else
                {
                    result = crowdWisdomConnection.unsubscribeNotification(systemId, token, checkout);
                }

                // Only the first record is serialized, which is the single record
                // CreateOrderRecord can build.
                if (debugMode && checkout.Length > 0)
                {
                    responseBase.request = Zallevia.Integrations.Utilities.Helpers.GetXMLFromObject(checkout[0]);
                }
                else
                {
                    responseBase.request = string.Empty;
                }

                if (result.Contains("error"))
                {
                    responseBase.message = GetErrorMessage(result);
                }
                else if (result.Contains("success"))
                {
                    responseBase.message = result;
                    responseBase.success = true;
                    if (checkout.Length > 0)
                    {
                        // customerId holds the person ID, and returning it in extraData lets
                        // ProcessResponse write PersonID onto the interaction.
                        responseBase.extraData.Add("PersonID", checkout[0].customerId);
                    }
                }
            }
            else
            {
                responseBase.message = authResponse.message;
            }

            return responseBase;
        }

        public virtual Services.checkoutRecord[] CreateOrderRecord(Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase orderGE, int orderLineId, string type)
        {

            // Only the first row of the lookup is used. customerId is the row's PersonID, and
            // subscriptionId is the order line ID.
            System.Data.DataTable LMSInfo = GetLMSInformationFromOrderLineID(orderLineId);
            Services.checkoutRecord[] checkout = new Services.checkoutRecord[0];

            if (LMSInfo != null && LMSInfo.Rows != null && LMSInfo.Rows.Count > 0)
            {
                checkout = new Services.checkoutRecord[]
                {
                    new Services.checkoutRecord
                    {
                        customerId = Zallevia.Integrations.Utilities.Methods.SafeString(LMSInfo.Rows[0]["PersonID"]),
                        email = Zallevia.Integrations.Utilities.Methods.SafeString(LMSInfo.Rows[0]["PersonEmail"]),
                        productId = Zallevia.Integrations.Utilities.Methods.SafeString(LMSInfo.Rows[0]["ProductID"]),
                        subscriptionId = Zallevia.Integrations.Utilities.Methods.SafeString(orderLineId),
                        useVariant = true,
                        useVariantSpecified = true
                    }
                };
            }

            return checkout;
        }

        public override Zallevia.LMS.Classes.ResponseBase Credit(int integrationLogID)
        {
            Classes.ResponseBase responseBase = new Classes.ResponseBase();
            string errors = string.Empty;

            try
            {
                // integrationLogID identifies an IntegrationLog record whose Request field holds
                // the JSON completion payload.
                Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase integrationLogGE = Application.GetEntityObject("IntegrationLog", integrationLogID);
                int LogTypeID = Zallevia.Integrations.Utilities.Methods.SafeInt(integrationLogGE.GetValue("LogTypeID"));
                Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE = Application.GetEntityObject("LearningManagementSystemInteractions", -1);
                string integrationLogRequest = Zallevia.Integrations.Utilities.Methods.SafeString(integrationLogGE.GetValue("Request"));
                // The raw payload is returned as the request whether or not processing succeeds.
                responseBase.request = integrationLogRequest;

                // Newtonsoft leaves missing fields at their defaults (0, null, DateTime.MinValue),
                // so a payload without TransactionID fails the check below. Malformed JSON throws
                // and is reported by the catch.
                DeserializerCreditClass parsedData = Newtonsoft.Json.JsonConvert.DeserializeObject<DeserializerCreditClass>(integrationLogRequest);

                //If Orders are not used, skip all the order checks.
                if (!useOrders)
                {
                    // Both IDs must be positive; a field missing from the payload deserializes to
                    // 0 and fails.
                    if (parsedData.PersonID > 0 && parsedData.ProductID > 0)
                    {
                        interactionGE.SetValue("IntegrationLog", integrationLogID);
                        interactionGE.SetValue("ProductID", parsedData.ProductID);
                        interactionGE.SetValue("PersonID", parsedData.PersonID);
                        interactionGE.SetValue("DateGenerated", System.DateTime.Now);
                        SetInteractionGEFieldsFromParsedData(interactionGE, parsedData);

                        // The interaction is saved before the log, so if the log save then fails,
                        // the interaction stays saved and the message reports its RecordID.
                        if (interactionGE.Save(false, ref errors))
                        {
                            integrationLogGE.SetValue("LinkedEntityRecordID", parsedData.PersonID);
                            integrationLogGE.SetValue("DateResponseReceived", System.DateTime.Now);

                            if (integrationLogGE.Save(false, ref errors))
                            {
                                // -1 is passed for both registration IDs because this mode has no
                                // order line. The registration updates are not run here.
                                string createEducationUnitError = CreateEducationUnitRecord(interactionGE, parsedData.PersonID, -1, -1, useOrders, LogTypeID);

                                if(string.IsNullOrEmpty(createEducationUnitError))
                                {
                                    responseBase.success = true;
                                } else
                                {
                                    responseBase.message = createEducationUnitError;
                                }                 
                            }
                            else
                            {
                                responseBase.message = string.Format("Failed to save integration log record after saving interaction record ID: {0}. Error: {1}", interactionGE.RecordID, errors);
                            }
                        }
                        else
                        {
                            responseBase.message = "Failed to save interaction record after parsing payload. Error: " + errors;
                        }
                    }
                    else
                    {
                        responseBase.message = "PersonID and ProductID are required in the Payload.";
                    }
                }
                else
                {
                    if (parsedData.TransactionID > 0)
                    {
                        // TransactionID is treated as the order line ID for the stored-procedure
                        // lookup.
                        System.Data.DataTable LMSInformation = GetLMSInformationFromOrderLineID(parsedData.TransactionID);

                        SetInteractionGEFieldsFromParsedData(interactionGE, parsedData);

                        interactionGE.SetValue("OrderLineID", parsedData.TransactionID);

                        interactionGE.SetValue("IntegrationLog", integrationLogID);
                        if (LMSInformation != null && LMSInformation.Rows != null && LMSInformation.Rows.Count > 0)
                        {
                            // These two values are what UpdateClassRegistration and
                            // UpdateMeetingRegistration use to reload the order and find this
                            // line.
                            CreditOrderID = Zallevia.Integrations.Utilities.Methods.SafeLong(LMSInformation.Rows[0]["OrderID"]);
                            CreditOrderDetailID = parsedData.TransactionID;

                            interactionGE.SetValue("ProductID", LMSInformation.Rows[0]["ProductID"]);
                            interactionGE.SetValue("PersonID", LMSInformation.Rows[0]["PersonID"]);
                            interactionGE.SetValue("OrderID", LMSInformation.Rows[0]["OrderID"]);
                            interactionGE.SetValue("RecordMappingID", LMSInformation.Rows[0]["RecordMappingID"]);
                            interactionGE.SetValue("ClassRegistration", LMSInformation.Rows[0]["ClassRegistration"]);
                            interactionGE.SetValue("MeetingRegistration", LMSInformation.Rows[0]["MeetingRegistration"]);

                            integrationLogGE.SetValue("LinkedEntityRecordID", LMSInformation.Rows[0]["PersonID"]);
                            integrationLogGE.SetValue("DateResponseReceived", System.DateTime.Now);
                            // The log is left Pending; this method does not change the status
                            // again on the success path.
                            integrationLogGE.SetValue("Status", Utilities.Status.Pending.ToString());

                            // Steps run in order: save the interaction, save the log, update the
                            // class registration, update the meeting registration, then create the
                            // Education Unit. The first failure sets the message and stops the
                            // chain, and earlier saves are kept.
                            if (interactionGE.Save(false, ref errors))
                            {
                                if (integrationLogGE.Save(false, ref errors))
                                {
                                    int ClassRegistrationID = Zallevia.Integrations.Utilities.Methods.SafeInt(LMSInformation.Rows[0]["ClassRegistration"]);
                                    int MeetingRegistrationID = Zallevia.Integrations.Utilities.Methods.SafeInt(LMSInformation.Rows[0]["MeetingRegistration"]);
                                    int PersonID = Zallevia.Integrations.Utilities.Methods.SafeInt(LMSInformation.Rows[0]["PersonID"]);

                                    // A positive ClassRegistrationID updates the class
                                    // registration. UpdateMeetingRegistration acts only when the
                                    // meeting ID is positive and the class ID is not, so at most
                                    // one of the two writes.
                                    string classRegistrationUpdateError = UpdateClassRegistration(interactionGE, PersonID, ClassRegistrationID);

                                    if (String.IsNullOrEmpty(classRegistrationUpdateError))
                                    {
                                        string meetingRegistrationUpdateError = UpdateMeetingRegistration(interactionGE, PersonID, MeetingRegistrationID, ClassRegistrationID);

                                        if (String.IsNullOrEmpty(meetingRegistrationUpdateError))
                                        {
                                            string createEducationUnitError = CreateEducationUnitRecord(interactionGE, PersonID, MeetingRegistrationID, ClassRegistrationID, useOrders, LogTypeID);

                                            if (string.IsNullOrEmpty(createEducationUnitError))
                                            {
                                                responseBase.success = true;
                                            }
                                            else
                                            {
                                                responseBase.message = createEducationUnitError;
                                            }
                                        }
                                        else
                                        {
                                            responseBase.message = meetingRegistrationUpdateError;
                                        }
                                    }
                                    else
                                    {
                                        responseBase.message = classRegistrationUpdateError;
                                    }
                                }
                                else
                                {
                                    responseBase.message = string.Format("Failed to save integration log record after saving LMS interaction ID: {0}. Error: {1}", interactionGE.RecordID, errors);
                                }
                            }
                            else
                            {
                                responseBase.message = "Failed to save interaction record after parsing payload. Error: " + errors;
                            }
                        }
                        else
                        {
                            // Without order-line data, the log is marked Error with a follow-up
                            // message and saved without checking the result. The interaction is
                            // not saved on this path.
                            integrationLogGE.SetValue("Status", Utilities.Status.Error.ToString());
                            integrationLogGE.SetValue("Response", string.Format("Failed to grab data for transaction ID (order line ID) {0}. Manual intervention will be required.", parsedData.TransactionID));
                            integrationLogGE.Save(false, ref errors);
                            responseBase.message = Zallevia.Integrations.Utilities.Methods.SafeString(integrationLogGE.GetValue("Response"));
                        }
                    }
                    else
                    {
                        responseBase.message = "TransactionID is required.";
                    }
                }
            } catch(Exception ex)
            {
                // Any exception, including a JSON parse failure, becomes the message and is
                // published, and success stays false.
                responseBase.message = ex.Message;
                Framework.ExceptionManagement.ExceptionManager.Publish(ex);
            }
      
            return responseBase;
        }

        public virtual void SetInteractionGEFieldsFromParsedData(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, DeserializerCreditClass parsedData)
        {
            // Copies the five completion fields that both Credit modes share. CompletionDate is
            // DateTime.MinValue when the payload omits it.
            interactionGE.SetValue("CompletionStatus", parsedData.CompletionStatus);
            interactionGE.SetValue("CompletionDate", parsedData.CompletionDate);
            interactionGE.SetValue("Score", parsedData.Score);
            interactionGE.SetValue("CreditValue", parsedData.CreditValue);
            interactionGE.SetValue("CreditType", parsedData.CreditType);
        }

        public override string CreateEducationUnitRecord(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID, bool useOrders, int LogTypeID)
        {
            string errors = string.Empty;

            decimal creditValue = Zallevia.Integrations.Utilities.Methods.SafeDecimal(interactionGE.GetValue("CreditValue"));
            decimal score = Zallevia.Integrations.Utilities.Methods.SafeDecimal(interactionGE.GetValue("Score"));
            string completionStatus = Zallevia.Integrations.Utilities.Methods.SafeString(interactionGE.GetValue("CompletionStatus"));

            // Nothing happens unless createEducationUnit is on and the status appears in
            // createEducationUnitStatuses. List.Contains compares strings exactly and
            // case-sensitively.
            if (createEducationUnit && createEducationUnitStatuses.Contains(completionStatus))
            {
                // A positive result is treated as an existing Education Unit, which is loaded and
                // rewritten only when creditValue is positive.
                int EducationUnitID = CheckIfLMSRequestHasAlreadyBeenProcessed(interactionGE.RecordID, useOrders, LogTypeID);
                // Example: an existing ID 7 with creditValue 0 skips the save but still links unit
                // 7 below, while a result of 0 loads entity 0 and saves it.
                if (EducationUnitID <= 0 || (EducationUnitID > 0 && creditValue > 0))
                {
                    Zallevia.Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase educationUnitGE = Application.GetEntityObject("Education Units", EducationUnitID);

                    educationUnitGE.SetValue("PersonID", PersonID);
                    educationUnitGE.SetValue("Status", "Approved");
                    educationUnitGE.SetValue("EducationUnits", creditValue);
                    educationUnitGE.SetValue("OrderMeetingDetailID", MeetingRegistrationID);
                    educationUnitGE.SetValue("ClassRegistrationID", ClassRegistrationID);
                    educationUnitGE.SetValue("Source", "External");
                    educationUnitGE.SetValue("ExternalSource", "CrowdWisdom LMS");
                    educationUnitGE.SetValue("ExternalSourceDescription", completionStatus);

                    if(educationUnitGE.Fields.IndexOf("Score") > 0)
                    {
                        educationUnitGE.SetValue("Score", score);
                    }

                    if (educationUnitGE.Save(false, ref errors))
                    {
                        // The saved RecordID replaces the looked-up value, so the link below
                        // points at the unit just saved.
                        EducationUnitID = Zallevia.Integrations.Utilities.Methods.SafeInt(educationUnitGE.RecordID);
                    }
                    else
                    {
                        // When the looked-up ID was not positive, a failed save keeps
                        // EducationUnitID non-positive, so the link step is skipped and this
                        // message is returned.
                        errors = "Failed to save Education Unit: " + errors;
                    }
                }

                if (EducationUnitID > 0)
                {
                    // Links the Education Unit back to the interaction; this needs a second save
                    // of the interaction.
                    interactionGE.SetValue("EducationUnit", EducationUnitID);

                    if (!interactionGE.Save(false, ref errors))
                    {
                        errors = string.Format("Failed to set Education Unit ID '{0}' on Interaction Record: {1}", EducationUnitID, errors);
                    }
                }
            }

            // An empty string means success, which is how Credit tests the result.
            return errors;
        }

        public override string UpdateClassRegistration(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int ClassRegistrationID)
        {
            string errors = string.Empty;

            // A non-positive ClassRegistrationID means there is no class registration, and the
            // method returns no error.
            if (ClassRegistrationID > 0)
            {
                string completionStatus = Zallevia.Integrations.Utilities.Methods.SafeString(interactionGE.GetValue("CompletionStatus"));
                decimal score = Zallevia.Integrations.Utilities.Methods.SafeDecimal(interactionGE.GetValue("Score"));
                DateTime completionDate = Zallevia.Integrations.Utilities.Methods.SafeDate(interactionGE.GetValue("CompletionDate"));

                string classRegistrationStatus;

                // A status missing from classStatusMappings is an error. A status mapped to an
                // empty value passes, but the Status field is not written.
                if (!classStatusMappings.TryGetValue(completionStatus, out classRegistrationStatus))
                {
                    errors = "Invalid class registration status '" + completionStatus + "'. Check 'classStatusMappings' attribute in LMS record.";
                }
                else
                {
                    // Reloads order CreditOrderID and finds line CreditOrderDetailID, so Credit
                    // must have set both first. The line's extended detail entity is the record
                    // updated and saved.
                    Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase OrderDetailGE = ((Zallevia.Applications.OrderEntry.OrderLinesEntity)Application.GetEntityObject("Orders", CreditOrderID).SubTypes["OrderLines"].Find("ID", CreditOrderDetailID)).ExtendedOrderDetailEntity;

                    if (!string.IsNullOrEmpty(classRegistrationStatus))
                    {
                        OrderDetailGE.SetValue("Status", classRegistrationStatus);
                    }

                    // A zero score and a DateTime.MinValue date are treated as absent and not
                    // written.
                    if (score != decimal.Zero)
                    {
                        OrderDetailGE.SetValue("Score", score);
                    }

                    if (completionDate != DateTime.MinValue)
                    {
                        OrderDetailGE.SetValue("DateCompleted", completionDate);
                    }

                    if (!OrderDetailGE.Save(false, ref errors))
                    {
                        errors = "Failed to save Class Registration: " + errors;
                    }
                }
            }

            return errors;
        }

        public override string UpdateMeetingRegistration(Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase interactionGE, int PersonID, int MeetingRegistrationID, int ClassRegistrationID)
        {
            string errors = string.Empty;

            // Runs only for a meeting registration with no class registration, so a line carrying
            // both is handled by UpdateClassRegistration alone.
            if (MeetingRegistrationID > 0 && ClassRegistrationID <= 0)
            {
                string completionStatus = Zallevia.Integrations.Utilities.Methods.SafeString(interactionGE.GetValue("CompletionStatus"));
                decimal score = Zallevia.Integrations.Utilities.Methods.SafeDecimal(interactionGE.GetValue("Score"));
                DateTime completionDate = Zallevia.Integrations.Utilities.Methods.SafeDate(interactionGE.GetValue("CompletionDate"));

                string meetingRegistrationStatus;

                // Lookup failures and empty mapped values behave as in UpdateClassRegistration,
                // but against meetingStatusMappings.
                if (!meetingStatusMappings.TryGetValue(completionStatus, out meetingRegistrationStatus))
                {
                    errors = "Invalid meeting registration status '" + completionStatus + "'. Check 'meetingStatusMappings' attribute in LMS record.";
                }
                else
                {
                    Framework.BusinessLogic.GenericEntity.ZalleviaGenericEntityBase OrderDetailGE = ((Zallevia.Applications.OrderEntry.OrderLinesEntity)Application.GetEntityObject("Orders", CreditOrderID).SubTypes["OrderLines"].Find("ID", CreditOrderDetailID)).ExtendedOrderDetailEntity;

                    if (!string.IsNullOrEmpty(meetingRegistrationStatus))
                    {
                        // The mapped value goes into StatusID and the date into CompletionDate,
                        // unlike the class path's Status and DateCompleted.
                        OrderDetailGE.SetValue("StatusID", meetingRegistrationStatus);
                    }

                    if (score != decimal.Zero)
                    {
                        OrderDetailGE.SetValue("Score", score);
                    }

                    if (completionDate != DateTime.MinValue)
                    {
                        OrderDetailGE.SetValue("CompletionDate", completionDate);
                    }

                    if (!OrderDetailGE.Save(false, ref errors))
                    {
                        errors = "Failed to save Meeting Registration: " + errors;
                    }
                }
            }

            return errors;
        }

        public virtual System.Data.DataTable GetLMSInformationFromOrderLineID(long OrderDetailID)
        {
            // Runs a stored procedure in the Orders entity database. Callers read PersonID,
            // ProductID, OrderID and the registration columns from the first row.
            string SPsQualifiedName = Application.GetEntityBaseDatabase("Orders") + "..spGetLMSInformationFromOrderLineID";

            System.Data.IDataParameter[] parameters =
            {
                DataAction.GetDataParameter("OrderDetailID", System.Data.SqlDbType.BigInt, OrderDetailID),
            };

            return DataAction.GetDataTableParametrized(SPsQualifiedName, System.Data.CommandType.StoredProcedure, parameters);
        }

        public virtual int CheckIfLMSRequestHasAlreadyBeenProcessed(long LMSInteractionID, bool UseOrders, int LogTypeID)
        {
            string SPsQualifiedName = Application.GetEntityBaseDatabase("Orders") + "..spCheckIfLMSRequestHasAlreadyBeenProcessed";

            System.Data.IDataParameter[] parameters =
            {
                DataAction.GetDataParameter("LMSInteractionID", System.Data.SqlDbType.BigInt, LMSInteractionID),
                DataAction.GetDataParameter("UseOrders", System.Data.SqlDbType.Bit, UseOrders),
                DataAction.GetDataParameter("LogTypeID", System.Data.SqlDbType.Int, LogTypeID)
            };

            // The scalar result goes through SafeInt. CreateEducationUnitRecord treats a positive
            // value as an existing Education Unit ID.
            return Zallevia.Integrations.Utilities.Methods.SafeInt(DataAction.ExecuteScalarParametrized(SPsQualifiedName, System.Data.CommandType.StoredProcedure, parameters));
        }

        public virtual string GetErrorMessage(string errorResult)
        {
            string errorMessage;

            // The lookup matches the whole result string exactly. A result "E1" absent from
            // errorList gives "E1 - Unexpected Error", and a listed one gives "E1 - " followed by
            // its text.
            if (!errorList.TryGetValue(errorResult, out errorMessage))
            {
                errorMessage = "Unexpected Error";
            }

            errorMessage = errorResult + " - " + errorMessage;
            return errorMessage;
        }

        /// <summary>
        /// JSON shape of the completion callback.
        /// </summary>
        public class DeserializerCreditClass
        {
            /// <summary>
            /// The order line ID, required and positive when useOrders is true.
            /// </summary>
            public int TransactionID;
            /// <summary>
            /// PersonID and ProductID are used straight from the payload only when useOrders is
            /// false.
            /// </summary>
            public int PersonID;
            public int ProductID;
            public string CompletionStatus;
            /// <summary>
            /// Not nullable, so an absent date becomes DateTime.MinValue.
            /// </summary>
            public DateTime CompletionDate;
            public string CreditType;
            public decimal Score;
            /// <summary>
            /// Written to the Education Unit's EducationUnits field. A value of zero or less keeps
            /// an existing unit from being rewritten.
            /// </summary>
            public decimal CreditValue;
        }
    }
}
