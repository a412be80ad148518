/*
 * Exposes the remote GetCurrentWorkflowTaskIDs call as a workflow process component that sends one
 * workflowTrackingId string and receives a string array. Besides the endpoint, timeout, optional
 * proxy token and optional client-certificate lookup, a usage setting decides whether the tracking
 * ID is sent and how strongly RunValidation reacts when it is empty. WriteToStream and
 * ReadFromStream persist the settings under fixed keys, and GetAddedData declares the output
 * variable that Run fills. Run resolves the ID and settings from the process data, configures the
 * proxy, attaches a certificate if asked, calls the service and applies CanReturnNull to a null
 * answer.
 */
namespace MyServiceDynamicService {
    using System;
    using System.Collections.Generic;
    using LogicBase.Core;
    using LogicBase.Framework;
    using LogicBase.Core.Data;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Components.Default.Security;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Xml.Serialization;
    using System.Security.Cryptography.X509Certificates;

    [VirtuosoComponentDescription()]
    [PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
    [PropertyPageJoinAttribute("Directory Service", "Session")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoinAttribute("Advanced", "Others")]
    [PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    public class GetCurrentWorkflowTaskIDsComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded {

        /// <summary>
        /// Holds the literal 30000 unless rebound. Run casts the evaluated value to int and assigns
        /// it to the proxy's Timeout.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);

        /// <summary>
        /// Defaults to Optional, so an empty tracking ID gives only a warning and Run still sends
        /// the evaluated value. The code tests for three values: MustBeFilledIn, Optional and
        /// Ignore.
        /// </summary>
        private LogicBase.Framework.WebParamUsageType _usage_Input_workflowTrackingId = LogicBase.Framework.WebParamUsageType.Optional;
        /// <summary>
        /// Run evaluates this even when usage is Ignore, and then replaces the result with null.
        /// </summary>
        private VariableOrValueDataType _workflowTrackingId = new VariableOrValueDataType(typeof(string));
    
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));

        /// <summary>
        /// When false, the certificate properties are hidden, RunValidation skips its FindValue
        /// check, and Run never opens a certificate store.
        /// </summary>
        private bool useClientCertificate = false;
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        private bool _canReturnNull = false;
    
        /// <summary>
        /// Variable name for the returned array. GetAddedData declares it, and Run assigns it only
        /// when the service returns a non-null array.
        /// </summary>
        private string _Result = "GetCurrentWorkflowTaskIDsComponentResult";

        /// <summary>
        /// The default endpoint is written into Url only under the designer, so construction leaves
        /// runtime and loaded instances unchanged.
        /// </summary>
        public GetCurrentWorkflowTaskIDsComponent() {
            if (DesignMode.IsInDesignMode) {
                Url.DefaultValue = "http://workflow-server.example/email_modul_2/MyService.asmx";
            }
        }

        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(System.Int32), false, false)]
        // Context of 'Others'
        [Category("Others")]
        public VariableOrValueDataType Timeout {
            get { return this._Timeout; }
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// The chosen value decides both the level of the empty-value reason in RunValidation and
        /// whether Run sends the configured ID or null.
        /// </summary>
        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.DisplayName("workflowTrackingId")]
        // Context of 'input params'
        [Category("input params")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_workflowTrackingId {
            get { return this._usage_Input_workflowTrackingId; }
            set {
                this._usage_Input_workflowTrackingId = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// When the usage is Ignore the value box is hidden, because Run then sends
        /// null in place of whatever was entered.
        /// </summary>
        [HideIfValueIs("Usage_Input_workflowTrackingId", LogicBase.Framework.WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false, false)]
        // Context of 'inputs'
        [Category("inputs")]
        public VariableOrValueDataType workflowTrackingId {
            get { return this._workflowTrackingId; }
            set {
                this._workflowTrackingId = value;
                this.IsValid(true);
            }
        }

        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule()]
        // Context of 'relative url'
        [Category("relative url")]
        public VariableOrValueDataType Url {
            get { return this._Url; }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }

        [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        // Context of 'Security'
        [Category("Security")]
        public VariableOrValueDataType SecurityToken {
            get { return this._securityToken; }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

        [PropertyIndex(0)]
        // Context of 'Client Certificate'
        [Category("Client Certificate")]
        public bool UseClientCertificate {
            get {
                return this.useClientCertificate;
            }
            set {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }

        [PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        // Context of 'Client Certificate'
        [Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreName StoreName {
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }

        [PropertyIndex(2)]
        [HideIfValueIs("UseClientCertificate", false)]
        // Context of 'Client Certificate'
        [Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }

        [PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        // Context of 'Client Certificate'
        [Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }

        [PropertyIndex(4)]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(string))]
        // Context of 'Client Certificate'
        [Category("Client Certificate")]
        public VariableOrValueDataType FindValue {
            get {
                return this._FindValue;
            }
            set {
                this._FindValue = value;
                this.IsValid(true);
            }
        }

        [PropertyIndex(0)]
        // Context of 'outputs'
        [Category("outputs")]
        public bool CanReturnNull {
            get {
                return this._canReturnNull;
            }
            set {
                this._canReturnNull = value;
                this.IsValid(true);
            }
        }
    
        [VariableType(typeof(string), true, true)]
        [StringNotEmptyRule()]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        // Context of 'outputs'
        [Category("outputs")]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Certificate lookup needs a FindValue, so turning on UseClientCertificate without one
        /// blocks running (Error). An empty tracking ID is an error only for MustBeFilledIn usage and
        /// a warning for Optional.
        /// </summary>
        protected override LogicBase.Framework.InvalidReason[] RunValidation() {
            LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
            if (((this.useClientCertificate == true) 
                        && (((this._FindValue == null) 
                                    || (this._FindValue.IsFilledIn() == false))))) {
                reasons.Add(
                    new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Error, 
                            "FindValue"));
            }
            // Ignore matches neither branch, so an empty tracking ID with usage Ignore produces no
            // reason. Example: an unset value with MustBeFilledIn gives one reason built without
            // an explicit BreakLevel, while Optional gives a Warning.
            if ((this._workflowTrackingId.IsFilledIn() == false)) {
                if ((this._usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.MustBeFilledIn)) {
                    reasons.Add(
                        new LogicBase.Framework.InvalidReason(this, "\'workflowTrackingId\' must be filled in", 
                                "workflowTrackingId"));
                }
                else {
                    if ((this._usage_Input_workflowTrackingId == LogicBase.Framework.WebParamUsageType.Optional)) {
                        reasons.Add(
                            new LogicBase.Framework.InvalidReason(this, "\'workflowTrackingId\' is empty", LogicBase.Framework.BreakLevel.Warning, 
                                    "workflowTrackingId"));
                    }
                }
            }
            return reasons.GetInvalidReasons();
        }

        /// <summary>
        /// Each key must match the string that ReadFromStream asks for. Most reads there are
        /// guarded, so a mismatch leaves that field at its initializer value on load.
        /// </summary>
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_workflowTrackingId", this._usage_Input_workflowTrackingId);
            stream.AddValue("_workflowTrackingId", this._workflowTrackingId);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // Only _Url, _Timeout and _Result are read unguarded; every other key is read only if
            // present. So a stream without the usage key yields Optional, and one without
            // FindValue keeps the field's freshly constructed value.
            this._Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            this._Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            if ((stream.ContainsValue("_canReturnNull") == true)) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if ((stream.ContainsValue("_usage_Input_workflowTrackingId") == true)) {
                // GetValue returns the stored enum as an object, so it is cast back to
                // WebParamUsageType.
                this._usage_Input_workflowTrackingId = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_workflowTrackingId", typeof(LogicBase.Framework.WebParamUsageType))));
            }
            if ((stream.ContainsValue("_workflowTrackingId") == true)) {
                this._workflowTrackingId = ((VariableOrValueDataType)(stream.GetValue("_workflowTrackingId", typeof(VariableOrValueDataType))));
            }
            if ((stream.ContainsValue("StoreName") == true)) {
                this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
            }
            if ((stream.ContainsValue("StoreLocation") == true)) {
                this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
            }
            if ((stream.ContainsValue("FindType") == true)) {
                this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
            }
            if ((stream.ContainsValue("FindValue") == true)) {
                this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }
            if ((stream.ContainsValue("useClientCertificate") == true)) {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if ((stream.ContainsValue("_securityToken") == true)) {
                this._securityToken = ((VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(VariableOrValueDataType))));
            }
        }

        /// <summary>
        /// Declares one variable named by Result and passes CanReturnNull along. A null or empty
        /// Result adds nothing, and Run still writes under that name.
        /// </summary>
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> definitions = new List<DataDefinition>();
            if (((Result != null) 
                        && (Result != ""))) {
                definitions.Add(new DataDefinition(Result, typeof(string), true, CanReturnNull));
            }
            return definitions.ToArray();
        }

        /// <summary>
        /// Steps run in order: the tracking ID is resolved and its usage applied first, then the
        /// endpoint, timeout and token, then the certificate. The output is written, or the null
        /// check applied, only after the call. Any failure is logged when enabled and rethrown with
        /// a bare throw, which keeps its stack trace.
        /// </summary>
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                // The value is evaluated before the usage is checked, so with Ignore this
                // evaluation still happens and its result is then discarded.
                string workflowTrackingId = ((string)(this.workflowTrackingId.GetValue(data)));
                // Only Ignore discards the configured value. Every other usage sends
                // what was evaluated from the data, even when that is null.
                if ((this._usage_Input_workflowTrackingId != LogicBase.Framework.WebParamUsageType.Ignore)) {
                    // Logs the name, type and value, or notes a null, and only when debug logging
                    // is on. The value itself is not changed here.
                    if ((this.IsDebugEnabled == true)) {
                        if ((workflowTrackingId != null)) {
                            this.LogDebug(
                                data, 
                                string.Format("Param {0} of type = {1} and value = {2}", 
                                        "workflowTrackingId", typeof(string), workflowTrackingId));
                        }
                        else {
                            this.LogDebug(
                                data, 
                                string.Format("Param {0} of type = {1} and value is NULL", 
                                        "workflowTrackingId", typeof(string)));
                        }
                    }
                }
                else {
                    // Ignoring means sending null, which a value type could not hold. String is a
                    // reference type, so this guard passes and the ID becomes null.
                    if ((typeof(string).IsValueType == true)) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    workflowTrackingId = null;
                }
                string url = ((string)(this.Url.GetValue(data)));
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, ("Url = " + url));
                }
                // An evaluated value that is not a boxed int makes this cast throw, and the catch
                // logs and rethrows it.
                int timeout = ((int)(this.Timeout.GetValue(data)));
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, ("Timeout = " + timeout.ToString()));
                }
                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                // With no token filled in, null is passed to ProxyFactory.
                if ((this._securityToken.IsFilledIn() == true)) {
                    securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // Url and Timeout are set on the proxy before the certificate and the call, so the
                // request of this run uses them.
                MyService service = ((MyService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(MyService), securityToken)));
                service.Url = url;
                service.Timeout = timeout;
                if ((this.useClientCertificate == true)) {
                    using (System.Security.Cryptography.X509Certificates.X509Store certStore = new System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation)) {
                        certStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                        // Passing true for validOnly drops certificates that fail validation.
                        // FindValue is evaluated from the data and matched according to FindType;
                        // with the defaults, that means by subject name in the current user's
                        // personal store.
                        System.Security.Cryptography.X509Certificates.X509Certificate2Collection certCollection = certStore.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                        if ((certCollection.Count < 1)) {
                            // With no valid match, the run stops before the service is called.
                            throw new Exception("Client Certificate is not found!");
                        }
                        // Only the first matching certificate is attached when several are found.
                        service.ClientCertificates.Add(certCollection[0]);
                    }
                }
                // The tracking ID passed here is null when usage is Ignore, and otherwise whatever
                // was evaluated, including null.
                string[] retVal = service.GetCurrentWorkflowTaskIDs(workflowTrackingId);
                // A non-null array, including an empty one, is stored as is under the Result name.
                if ((retVal != null)) {
                    data[this.Result] = retVal;
                }
                else {
                    // With CanReturnNull true, a null answer is accepted and the Result variable
                    // is simply not written. With false, the run fails.
                    if ((this.CanReturnNull == false)) {
                        Exception exn = new Exception("Null return is not allowed");
                        if ((this.IsErrorEnabled == true)) {
                            // When error logging is on, this exception is logged here and then
                            // logged again, by message, in the outer catch before it is rethrown.
                            this.LogError(data, exn);
                        }
                        throw exn;
                    }
                }
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception exn) {
                if ((this.IsErrorEnabled == true)) {
                    this.LogError(data, ("Exception at Run method with message :" + exn.Message));
                }
                // The bare throw rethrows the original exception, so callers see where it was
                // raised, including for the null-return failure above.
                throw;
            }
        }
    }
}
