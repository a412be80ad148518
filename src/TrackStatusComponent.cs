/*
 * A workflow step that calls the TrackStatus web service method with a tracking ID and puts the
 * returned WorkStatus into the workflow data under the name held in Result. Each setting is a
 * public property over a private field, and most setters rerun validation through IsValid(true).
 * RunValidation checks the client certificate settings and the tracking ID against its usage mode.
 * WriteToStream and ReadFromStream save and restore the fields by string key, and GetAddedData
 * declares the output variable. At run time, Run resolves each input from the data, builds a
 * proxy, optionally attaches a client certificate, calls the service and handles a null result
 * according to CanReturnNull.
 */
namespace MyServiceDynamicService
{
    using System;
    using System.Collections.Generic;
    using System.Drawing.Design;
    using System.ComponentModel;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Core;
    using LogicBase.Framework;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Security;

            /// <summary>
        /// Track status
        /// </summary>
        [VirtuosoComponentDescriptionAttribute()]
        [PropertyPageJoinAttribute("Advanced", new string[] { "Others"})]
        [PropertyPageJoinAttribute("Security", new string[] { "Client Credentials","Service Credentials","Request","Response","Fault","More Security"})]
        [PropertyPageOrderAttribute(new string[] { "Configuration","Advanced","Settings"})]
        [PropertyPageJoinAttribute("Configuration", new string[] { "relative url","headers","inputs","outputs"})]
        [PropertyPageJoinAttribute("Params Usage", new string[] { "input params","output params"})]
        [PropertyPageJoinAttribute("Directory Service", new string[] { "Session"})]
        public class TrackStatusComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
        {
            // The field initializers have already created _Url, so the constructor can set its
            // DefaultValue. That is done only in design mode. At run time _Url stays empty until
            // the designer or ReadFromStream fills it.
            public TrackStatusComponent() : base()
            {
                        if (DesignMode.IsInDesignMode)
                        {
                            this.Url.DefaultValue = "http://workflow-server.example/email_modul_2/MyService.asmx";
                        }

            }
            /// <summary>
            /// Timeout in ms
            /// </summary>
            [VariableOrValueNotEmptyRule]
            [VariableType(typeof(int), false, false)]
            [Category("Others")]
            public VariableOrValueDataType Timeout { 
                // The assignment is followed by IsValid(true), as in most setters here. The
                // StoreName, StoreLocation and FindType setters store their value without that
                // call.
                set
                {
                    this._Timeout = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._Timeout;
                }
            }
            // The default is 30000, which the summary gives in milliseconds, so 30 seconds. Run
            // resolves it against the data, casts it to int and copies it to proxy.Timeout.
            private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
            
            /// <summary>
            /// Usage for workflowTrackingId
            /// </summary>
            [DisplayName("workflowTrackingId")]
            [Category("input params")]
            [PropertyEditor(typeof(RadioButtonGroup))]
            public LogicBase.Framework.WebParamUsageType Usage_Input_workflowTrackingId { 
                // The usage mode decides two things: whether RunValidation reports an empty ID as
                // an error, as a warning or not at all, and whether Run passes the resolved ID to
                // the service or replaces it with null.
                set
                {
                    this._usage_Input_workflowTrackingId = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._usage_Input_workflowTrackingId;
                }
            }
            // By default the ID is optional, and validation only warns when it is empty.
            private LogicBase.Framework.WebParamUsageType _usage_Input_workflowTrackingId = LogicBase.Framework.WebParamUsageType.Optional;
            
            /// <summary>
            /// Input workflowTrackingId. <see cref="LogicBase.Core.Data.IData">IData</see>
            /// </summary>
            [Category("inputs")]
            [HideIfValueIs("Usage_Input_workflowTrackingId", LogicBase.Framework.WebParamUsageType.Ignore)]
            [VariableType(typeof(string), false, false)]
            public VariableOrValueDataType workflowTrackingId { 
                set
                {
                    this._workflowTrackingId = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._workflowTrackingId;
                }
            }
            // The field starts with no value. Under the default Optional usage, RunValidation
            // therefore adds a warning until it is filled in.
            private VariableOrValueDataType _workflowTrackingId = new VariableOrValueDataType(typeof(string));
            
            /// <summary>
            /// URL to the web service
            /// </summary>
            [VariableOrValueNotEmptyRule]
            [VariableType(typeof(string), false, false)]
            [Category("relative url")]
            public VariableOrValueDataType Url { 
                set
                {
                    this._Url = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._Url;
                }
            }
            // The field starts empty. Run casts its resolved value to string and assigns it to
            // proxy.Url, overriding whatever address the proxy was created with.
            private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
            
            /// <summary>
            /// Security token to be used 
            /// </summary>
            [VariableType(typeof(ProxySecurityToken))]
            [Category("Security")]
            public VariableOrValueDataType SecurityToken { 
                // The token value is optional. When it is not filled in, Run passes a null token
                // to ProxyFactory.GetProxy.
                set
                {
                    this._securityToken = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._securityToken;
                }
            }
            private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
            
            /// <summary>
            /// Indicates whether we should use Client Certificate or not
            /// </summary>
            [PropertyIndex(0)]
            [Category("Client Certificate")]
            public bool UseClientCertificate { 
                set
                {
                    this.useClientCertificate = value;
                    
                    IsValid(true);
                }
                get
                {
                return this.useClientCertificate;
                }
            }
            // This flag controls both the FindValue check in RunValidation and the certificate
            // store lookup in Run. When it is false, the four certificate properties below are
            // hidden and not used at run time.
            private bool useClientCertificate = false;
            
            /// <summary>
            /// Client certificate store name
            /// </summary>
            [HideIfValueIs("UseClientCertificate", false)]
            [PropertyIndex(1)]
            [Category("Client Certificate")]
            public StoreName StoreName { 
                set
                {
                    this._StoreName = value;
                }
                get
                {
                return this._StoreName;
                }
            }
            // Together with the CurrentUser default below, the lookup searches the personal store
            // of the user the process runs as, unless these values are changed.
            private StoreName _StoreName = StoreName.My;
            
            /// <summary>
            /// Client certificate location
            /// </summary>
            [HideIfValueIs("UseClientCertificate", false)]
            [PropertyIndex(2)]
            [Category("Client Certificate")]
            public StoreLocation StoreLocation { 
                set
                {
                    this._StoreLocation = value;
                }
                get
                {
                return this._StoreLocation;
                }
            }
            private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
            
            /// <summary>
            /// Client certificate find type
            /// </summary>
            [HideIfValueIs("UseClientCertificate", false)]
            [PropertyIndex(3)]
            [Category("Client Certificate")]
            public X509FindType FindType { 
                set
                {
                    this._FindType = value;
                }
                get
                {
                return this._FindType;
                }
            }
            // With this default, FindValue is compared against certificate subject names by
            // X509Certificate2Collection.Find.
            private X509FindType _FindType = X509FindType.FindBySubjectName;
            
            /// <summary>
            /// Client certificate find value
            /// </summary>
            [HideIfValueIs("UseClientCertificate", false)]
            [PropertyIndex(4)]
            [VariableType(typeof(string))]
            [Category("Client Certificate")]
            public VariableOrValueDataType FindValue { 
                set
                {
                    this._FindValue = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._FindValue;
                }
            }
            // RunValidation raises an Error on this property when UseClientCertificate is true and
            // the value is null or not filled in. When the flag is false, an empty value passes.
            private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
            
            /// <summary>
            /// Can web service return null? If so, this must be set.
            /// </summary>
            [PropertyIndex(0)]
            [Category("outputs")]
            public bool CanReturnNull { 
                set
                {
                    this._canReturnNull = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._canReturnNull;
                }
            }
            // With the default false, Run throws when the service returns null. With true, a null
            // result is accepted and nothing is written to the data.
            private bool _canReturnNull = false;
            
            /// <summary>
            /// Output Result. <see cref="LogicBase.Core.Data.IData">IData</see>
            /// </summary>
            [StringNotEmptyRule]
            [VariableType(typeof(WorkStatus), false, true)]
            [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
            [Category("outputs")]
            public string Result { 
                set
                {
                    this._Result = value;
                    
                    IsValid(true);
                }
                get
                {
                return this._Result;
                }
            }
            // This string is the key under which Run stores the service output and the name that
            // GetAddedData declares. For example, by default the WorkStatus lands in
            // data["TrackStatusComponentResult"].
            private string _Result = "TrackStatusComponentResult";
            
            
            
            // Reasons are collected in a list and returned as an array, so several problems are
            // reported together. For example, with UseClientCertificate true, FindValue empty and
            // the tracking ID empty under Optional usage, the result holds one Error and one
            // Warning.
            protected override InvalidReason[] RunValidation()
            {
                InvalidReasonsList invalidReasons = new InvalidReasonsList();
                
                // The null test comes first so IsFilledIn is never called on a null field, because
                // || stops evaluating once the null test is true.
                if(useClientCertificate && (_FindValue == null || !_FindValue.IsFilledIn()))
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Error, "FindValue"));
                }
                
                // An empty tracking ID is an error only under MustBeFilledIn. Under
                // Optional it is reported with Warning, so validation still
                // passes. Any other usage adds nothing.
                if (!this._workflowTrackingId.IsFilledIn())
                {
                    if (_usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.MustBeFilledIn)
                    {
                        // This reason is built without a BreakLevel argument, so its level is
                        // whatever that constructor overload gives.
                        invalidReasons.Add(new InvalidReason(this, "'workflowTrackingId' must be filled in", "workflowTrackingId"));
                    }
                    
                    else if (_usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.Optional)
                    {
                        invalidReasons.Add(new InvalidReason(this, "'workflowTrackingId' is empty", LogicBase.Framework.BreakLevel.Warning, "workflowTrackingId"));
                    }

                }

                return invalidReasons.GetInvalidReasons();
            }
            
            // The base state is written first, then each field under its own key. The keys must
            // match those in ReadFromStream exactly, including the four certificate keys and
            // useClientCertificate, which have no underscore prefix.
            public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
            {
                base.WriteToStream(stream);
                stream.AddValue("_Url", _Url);
                stream.AddValue("_Timeout", _Timeout);
                stream.AddValue("_canReturnNull", _canReturnNull);
                stream.AddValue("_Result", _Result);
                stream.AddValue("_usage_Input_workflowTrackingId", _usage_Input_workflowTrackingId);
                stream.AddValue("_workflowTrackingId", _workflowTrackingId);
                stream.AddValue("StoreName", _StoreName);
                stream.AddValue("StoreLocation", _StoreLocation);
                stream.AddValue("FindType", _FindType);
                stream.AddValue("FindValue", _FindValue);
                stream.AddValue("useClientCertificate", useClientCertificate);
                stream.AddValue("_securityToken", _securityToken);
            }
            
            public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
            {
                // The base state is read first, in the same order as WriteToStream writes it.
                base.ReadFromStream(stream);
                // _Url, _Timeout and _Result are read without a ContainsValue check, unlike the
                // fields after them. Those later fields keep their initializer default when the
                // stream lacks the key. For example, a stream without "_canReturnNull" leaves that
                // flag false.
                this._Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
                this._Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
                
                if (stream.ContainsValue("_canReturnNull")) { this._canReturnNull = stream.GetBoolean("_canReturnNull"); }
                
                this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
                
                if (stream.ContainsValue("_usage_Input_workflowTrackingId"))
                {
                   this._usage_Input_workflowTrackingId = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_workflowTrackingId", typeof(LogicBase.Framework.WebParamUsageType))));
                }
                
                if (stream.ContainsValue("_workflowTrackingId"))
                {
                   this._workflowTrackingId = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_workflowTrackingId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
                }
                
                // The certificate settings use the generic GetValue<T> overload instead of the
                // typed call and cast used above. Each keeps its default, such as StoreName.My,
                // when its key is absent.
                if (stream.ContainsValue("StoreName")) { this._StoreName = stream.GetValue<StoreName>("StoreName"); }
                
                if (stream.ContainsValue("StoreLocation")) { this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation"); }
                
                if (stream.ContainsValue("FindType")) { this._FindType = stream.GetValue<X509FindType>("FindType"); }
                
                if (stream.ContainsValue("FindValue")) { this._FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue"); }
                
                if (stream.ContainsValue("useClientCertificate")) { this.useClientCertificate = stream.GetBoolean("useClientCertificate"); }
                
                if (stream.ContainsValue("_securityToken"))
                {
                   this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
                }
            }
            
            // The method declares at most one data item, the output named by Result, typed as
            // WorkStatus, with CanReturnNull as its last flag. A null or empty Result gives an
            // empty array. For example, the defaults give one definition named
            // "TrackStatusComponentResult".
            public DataDefinition[] GetAddedData()
            {
                List<DataDefinition> dataDefinitionList = new List<DataDefinition>();
                if ((this.Result != null) 
                            && (this.Result != ""))
                {
                    dataDefinitionList.Add(new DataDefinition(this.Result, typeof(MyServiceDynamicService.WorkStatus), false, this.CanReturnNull));
                }
                
                return dataDefinitionList.ToArray();
            }
            
            // The steps run in a fixed order: resolve the tracking ID, URL and timeout from the
            // data, build the proxy, attach the certificate, call the service, then store or
            // reject the result. Any exception is logged once more in the catch block and
            // rethrown.
            public override void Run(IData data)
            {
                try{
                    // The value is read before the usage check, so a variable that fails to
                    // resolve throws even when the usage is Ignore.
                    string wfID = (string)this.workflowTrackingId.GetValue(data);
                    
                    // In every mode except Ignore, the resolved ID is only logged here and then
                    // passed to the service unchanged, even when it is null.
                    if ((_usage_Input_workflowTrackingId != LogicBase.Framework.WebParamUsageType.Ignore))
                    {
                        if (base.IsDebugEnabled)
                        {
                            if (wfID != null)
                            {
                                base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "workflowTrackingId", typeof(string), wfID));
                            }
                    else
                            {
                                base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "workflowTrackingId", typeof(string)));
                            }
                        }
                    }
                    else
                    {
                        // Because string is a reference type, this check does not throw for this
                        // parameter. Execution continues, and the ID is cleared.
                        if (typeof(string).IsValueType){ throw new Exception("ValueType webparam cannot be ignored"); }
                        wfID = null;
                    }
                    
                    string url = (string)Url.GetValue(data);
                    if (base.IsDebugEnabled) { base.LogDebug(data, "Url = " + url); }
                    
                    // The resolved object is cast directly to int, so the value must resolve to a
                    // boxed int.
                    int timeout = (int)Timeout.GetValue(data);
                    if (base.IsDebugEnabled) { base.LogDebug(data, "Timeout = " + timeout.ToString()); }
                    
                    LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                    // The token is resolved from the data only when the property is filled in.
                    // Otherwise the null declared above goes to the proxy factory.
                    if (_securityToken.IsFilledIn())
                    {
                        securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(_securityToken.GetValue(data)));
                    }
                    // The proxy comes from the factory with the token applied. The URL and timeout
                    // are set afterwards, so they take effect for the call below.
                    MyService proxy = ((MyService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(MyService), securityToken)));
                    proxy.Url = url;
                    proxy.Timeout = timeout;
                    
                    if (useClientCertificate)
                    {
                        // The store is opened read-only and closed again when the block is left.
                        using (X509Store store = new X509Store(StoreName, StoreLocation))
                        {
                            store.Open(OpenFlags.ReadOnly);
                            
                            // Passing true for validOnly limits the results to certificates that
                            // pass validation. When several match, only the first is added to the
                            // proxy.
                            X509Certificate2Collection findResults = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                            if (findResults.Count < 1)
                            {
                                throw new Exception("Client Certificate is not found!");
                            }
                            proxy.ClientCertificates.Add(findResults[0]);
                        }
                    }

                    // When the input usage is Ignore, wfID is null here, so the service
                    // is always called with a null tracking ID in that mode.
                    WorkStatus wsdlOutput = proxy.TrackStatus(wfID);
                    // A non-null result overwrites any existing value under the Result key.
                    if (wsdlOutput != null)
                    {
                        data[Result] = wsdlOutput;
                    }
                    
                    else
                    {
                        // When nulls are allowed, the data is left as it was, so any earlier value
                        // under the Result key stays in place.
                        if (this.CanReturnNull == false)
                        {
                            // This error is logged here as an exception and then logged again as a
                            // message by the catch block below.
                            Exception e = new Exception("Null return is not allowed"); 
                            if (base.IsErrorEnabled) { base.LogError(data, e); }
                            throw e;
                        }
                    }
                    if (base.IsDebugEnabled){ base.LogDebug(data, "done!");}
                }
                catch (Exception e)
                {
                    // The exception is only logged when error logging is enabled. It is then
                    // rethrown with throw;, which keeps its original stack trace for the caller.
                    if (base.IsErrorEnabled)
                    {
                        base.LogError(data, "Exception at Run method with message :" + e.Message);
                    }
                    throw;
                }
            }
        }
}
