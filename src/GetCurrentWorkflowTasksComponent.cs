/*
 * Calls the MyService web service operation GetCurrentWorkflowTasks with one tracking id and
 * stores the returned WorkflowTaskResult array in a workflow variable whose name is configured in
 * Result. Most property setters call IsValid(true), so RunValidation runs again after each change
 * and reports a missing certificate find value or an empty tracking id. WriteToStream and
 * ReadFromStream save and restore the configuration under matching string keys, and GetAddedData
 * declares the output variable to the designer. At run time, Run resolves each value against the
 * data object, builds a proxy, optionally attaches a certificate from the local store, invokes the
 * operation and writes or rejects the result.
 */
namespace MyServiceDynamicService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Security.Cryptography.X509Certificates;

    /* Virtuoso core assembly */
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Components.Default.Security;

    /// <summary>
    /// Auto generated class for GetCurrentWorkflowTasksComponent
    /// Inherits from AbstractSinglePathProcessComponent
    /// </summary>
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    public class GetCurrentWorkflowTasksComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, ISinglePathDataAdded, LogicBase.Core.IOrchestrationComponent
    {
        // Defaults to 30000. Run casts the resolved value straight to int and assigns it to the
        // proxy's Timeout, so a variable bound here must hold an Int32 or the cast throws.
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        /// <summary>
        /// Type: Int32
        /// </summary>
        [Category("Others")]
        [VariableTypeAttribute(typeof(int), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            // Each setter calls IsValid(true) so the reasons shown in the designer are recomputed
            // immediately after the value changes.
            set { _Timeout = value; IsValid(true); }
        }

        // Defaults to Optional. In that mode an empty tracking id produces only a warning, and the
        // value is still sent to the service.
        LogicBase.Framework.WebParamUsageType _usage_Input_workflowTrackingId = LogicBase.Framework.WebParamUsageType.Optional;
        // Ignore hides the workflowTrackingId input through HideIfValueIs and makes Run send null
        // to the service. MustBeFilledIn turns an empty value into a validation reason without a
        // Warning level.
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("workflowTrackingId")]
        [Category("input params")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_workflowTrackingId
        {
            get { return _usage_Input_workflowTrackingId; }
            set { _usage_Input_workflowTrackingId = value; IsValid(true); }
        }


        // Holds either a literal string or a variable reference. Run resolves it with
        // GetValue(data) on every call.
        VariableOrValueDataType _workflowTrackingId = new VariableOrValueDataType(typeof(string));
        [HideIfValueIs("Usage_Input_workflowTrackingId", LogicBase.Framework.WebParamUsageType.Ignore)]
        [VariableTypeAttribute(typeof(string), false, false)]
        [Category("inputs")]
        public VariableOrValueDataType workflowTrackingId
        {
            get { return _workflowTrackingId; }
            set { _workflowTrackingId = value; IsValid(true); }
        }
        /// <summary>
        /// Url for this component.  Type: AnyURI
        /// </summary>
        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        // Outside the designer there is no default, so a component created in code has an empty
        // Url until one is set. Empty values are caught by VariableOrValueNotEmptyRule.
        [VariableTypeAttribute(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
        [Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }


        // Optional. When not filled in, Run passes a null token to ProxyFactory.GetProxy.
        VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [VariableTypeAttribute(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        // Controls the visibility of the four certificate properties below through HideIfValueIs,
        // and enables both the FindValue check in RunValidation and the certificate lookup in Run.
        bool useClientCertificate = false;
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set { useClientCertificate = value; IsValid(true); }
        }

        // Unlike most setters here, this one and the next two do not call IsValid. None of these
        // three values is examined by RunValidation.
        StoreName _StoreName = StoreName.My;
        [PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        public StoreName StoreName
        {
            get { return _StoreName; }
            set { _StoreName = value; }
        }
        StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        [PropertyIndex(2)]
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }
        X509FindType _FindType = X509FindType.FindBySubjectName;
        [PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }
        // Resolved against the data object only in Run, and passed as the search value for
        // FindType. RunValidation reports an Error when this is not filled in while
        // UseClientCertificate is true.
        VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(String));
        [PropertyIndex(4)]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableTypeAttribute(typeof(String))]
        [Category("Client Certificate")]
        public VariableOrValueDataType FindValue
        {
            get { return _FindValue; }
            set { _FindValue = value; IsValid(true); }
        }


        /// <summary>
        /// Type: Boolean
        /// </summary>
        bool _canReturnNull = false;
        // Used twice: GetAddedData passes it as the nullable flag of the output definition, and
        // Run throws on a null service result when this is false.
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; IsValid(true); }
        }


        /// <summary>
        /// Store the result of the call in this variable
        /// </summary>
        string _Result = "GetCurrentWorkflowTasksComponentResult";
        // Names the workflow variable that receives the result, not the result itself.
        // StringNotEmptyRule flags an empty name. GetAddedData also skips the declaration in that
        // case.
        [Category("outputs")]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
        [StringNotEmptyRule]
        [VariableTypeAttribute(typeof(WorkflowTaskResult), true, true)]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GetCurrentWorkflowTasksComponent()
            : base()
        {
            //If this component is added to the designer, some default values could be used.
            if (DesignMode.IsInDesignMode)
            {
                // Only applied when the designer creates the component. Instances created at run
                // time keep whatever Url was stored or set.
                this.Url.DefaultValue = @"http://webservice.example/email_modul_2/MyService.asmx";
            }
        }

        // Builds a fresh list on each call, so reasons from earlier runs never accumulate. For
        // example, UseClientCertificate true with an empty FindValue, plus an empty tracking id
        // under Optional usage, yields two reasons: one Error and one Warning.
        protected override LogicBase.Framework.InvalidReason[] RunValidation()
        {
            LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
            // A client certificate with no FindValue is an Error, which blocks invocation.
            // Without this check, Run would fail later when FindValue.GetValue is called.
            if (useClientCertificate && !(_FindValue != null && _FindValue.IsFilledIn()))
            {
                reasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Error, "FindValue"));
            }
            // An empty tracking id is an error only when the usage is MustBeFilledIn. When the usage is
            // Optional it is reported at Warning level, and when it is Ignore it is not reported
            // at all.
            if (!_workflowTrackingId.IsFilledIn())
            {
                // An Ignore usage matches neither branch below, so an empty id then produces no
                // reason.
                if (_usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.MustBeFilledIn)
                {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "'workflowTrackingId' must be filled in",
                    "workflowTrackingId"));
                }
                else if (_usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.Optional)
                {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "'workflowTrackingId' is empty",
                        LogicBase.Framework.BreakLevel.Warning,
                        "workflowTrackingId"));
                }
            }
            // Returns the collected reasons. When none were added, it returns whatever
            // InvalidReasonsList gives for an empty list.
            return reasons.GetInvalidReasons();

        }

        // The base state is written first and ReadFromStream reads it first. Each key string here
        // must match the one used in ReadFromStream exactly, or that field silently keeps its
        // default on load.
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
            // The values are read in the same order they were written.
            base.ReadFromStream(stream);

            // _Url, _Timeout and _Result are read without a ContainsValue guard, so a stream
            // lacking these keys depends on how GetValue handles a missing key.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

            // The remaining reads are guarded by ContainsValue. When a key is absent, the field
            // keeps the default from its initializer, for example Optional usage, StoreName.My,
            // CurrentUser and FindBySubjectName.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));




            if (stream.ContainsValue("_usage_Input_workflowTrackingId"))
            {
                _usage_Input_workflowTrackingId = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_workflowTrackingId", typeof(LogicBase.Framework.WebParamUsageType));
            }
            if (stream.ContainsValue("_workflowTrackingId"))
            {
                _workflowTrackingId = (VariableOrValueDataType)stream.GetValue("_workflowTrackingId", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("StoreName")) _StoreName = stream.GetValue<StoreName>("StoreName");
            if (stream.ContainsValue("StoreLocation")) _StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            if (stream.ContainsValue("FindType")) _FindType = stream.GetValue<X509FindType>("FindType");
            if (stream.ContainsValue("FindValue")) _FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            if (stream.ContainsValue("useClientCertificate")) useClientCertificate = stream.GetBoolean("useClientCertificate");

            if (stream.ContainsValue("_securityToken"))
            {
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }

        }

        #region Added
        // Tells the designer which variable Run will write to. The output is one definition of
        // type WorkflowTaskResult named by Result, with the nullable flag taken from
        // CanReturnNull.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            List<LogicBase.Core.Data.DataDefinition> resultDefinitions = new List<LogicBase.Core.Data.DataDefinition>();
            // A null or empty variable name produces an empty array, so no output variable is
            // declared.
            if (Result != null && Result != "")
            {
                resultDefinitions.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(WorkflowTaskResult), true, CanReturnNull));
            }
            return resultDefinitions.ToArray();
        }
        #endregion
        /// <summary>
        /// Creates MyService, fill in the webparams and invokes the webservice.
        /// </summary>
        /// <param name="data">The data object defining the data source and destination</param>
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                #region Param workflowTrackingId of type String
                // The value is resolved even when usage is Ignore. In that case it is discarded
                // further down.
                string workflowTrackingId = (string)this.workflowTrackingId.GetValue(data);
                if (_usage_Input_workflowTrackingId != LogicBase.Framework.WebParamUsageType.Ignore)
                {
                    if (this.IsDebugEnabled)
                    {
                        if (workflowTrackingId != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "workflowTrackingId", typeof(string), workflowTrackingId));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "workflowTrackingId", typeof(string)));
                        }
                    }
                }
                else
                {
                    // string is a reference type, so IsValueType is false and this throw never
                    // fires for this parameter. Ignore therefore always leads to sending null.
                    if (typeof(string).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");
                    workflowTrackingId = null;
                }
                #endregion

                #region Param Url
                // Cast to string without a null check. An unresolved Url becomes a null proxy Url.
                string url = (string)Url.GetValue(data);
                if (this.IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }
                #endregion

                #region Param Timeout
                // Unboxing to int throws if the resolved value is null or not an Int32. The
                // exception reaches the catch block below, which logs it and rethrows it.
                int timeout = (int)Timeout.GetValue(data);
                if (this.IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout.ToString());
                }
                #endregion

                #region Param SecurityToken
                ProxySecurityToken securityToken = null;
                // Resolved only when filled in. Otherwise the proxy is requested with a null
                // token.
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                #endregion

                // Url and Timeout must be set on the proxy before the operation call below, which
                // uses them.
                MyService service = (MyService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(MyService), securityToken);
                service.Url = url;
                service.Timeout = timeout;

                if (useClientCertificate)
                {
                    using (X509Store certStore = new X509Store(StoreName, StoreLocation))
                    {
                        certStore.Open(OpenFlags.ReadOnly);
                        // With validOnly set to true, Find returns only certificates that pass
                        // chain validation. An expired or untrusted match is therefore treated as
                        // not found.
                        X509Certificate2Collection certCollection = certStore.Certificates.Find(
                                                    FindType,
                                                    FindValue.GetValue(data),
                                                    true);
                        // When several certificates match, only the first in the collection is
                        // attached. When none match, the call fails before the service is
                        // contacted.
                        if (certCollection.Count < 1)
                            throw new Exception("Client Certificate is not found!");
                        service.ClientCertificates.Add(certCollection[0]);
                    }
                }

                // Blocks until the service answers or the configured timeout elapses.
                WorkflowTaskResult[] resultObj = service.GetCurrentWorkflowTasks(workflowTrackingId);

                // A non-null array, including an empty one, is stored under the variable named by
                // Result. A null result leaves the variable unset when CanReturnNull is true, and
                // throws when it is false.
                if (resultObj != null)
                {
                    data[Result] = resultObj;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        Exception nullException = new Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) LogError(data, nullException);
                        throw (nullException);
                    }
                }
                if (this.IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception error)
            {
                // Every failure is logged when error logging is enabled, including cast failures,
                // certificate lookup failures, service faults and the null-return exception. The
                // bare throw then rethrows the same exception with its original stack trace to the
                // caller of Run.
                if (this.IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + error.Message);
                }
                throw;
            }
        }
    }
}
