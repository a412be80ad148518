/*
 * Exposes one remote CheckAutoStart call as a workflow process component. Its properties hold the
 * endpoint, timeout, optional proxy security token and optional client-certificate lookup, several
 * of them as a literal or a variable evaluated from the process data at run time. WriteToStream
 * and ReadFromStream persist these settings under fixed keys. RunValidation rejects certificate
 * use without a lookup value, and GetAddedData declares the bool output variable. Run resolves the
 * settings, builds and configures the proxy, attaches a certificate when asked, calls the service
 * and stores its answer under the name held in Result.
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
    [PropertyPageJoinAttribute("Directory Service", "Session")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoinAttribute("Advanced", "Others")]
    [PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
    public class CheckAutoStartComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded {

        /// <summary>
        /// Timeout starts as the literal 30000. Run evaluates it and casts the result to int, and
        /// the VariableType attribute on the property limits a variable binding to Int32.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
    
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));

        /// <summary>
        /// Gates the whole certificate group. When false, the HideIfValueIs attributes hide
        /// StoreName, StoreLocation, FindType and FindValue, RunValidation skips its FindValue
        /// check, and Run opens no store.
        /// </summary>
        private bool useClientCertificate = false;
        /// <summary>
        /// With these defaults, Run searches the current user's personal store, matching by subject
        /// name.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        private bool _canReturnNull = false;
    
        /// <summary>
        /// Name of the process variable that Run writes the service's answer to. GetAddedData
        /// declares a variable under the same name, so changing it changes what later components
        /// must read.
        /// </summary>
        private string _Result = "CheckAutoStartComponentResult";

        /// <summary>
        /// A default endpoint goes into Url only in the designer, so a new component shows a ready
        /// address. At run time Url keeps whatever was configured or loaded.
        /// </summary>
        public CheckAutoStartComponent() {
            if (DesignMode.IsInDesignMode) {
                Url.DefaultValue = "http://workflow-server.example/email_modul_2/MyService.asmx";
            }
        }

        [VariableType(typeof(System.Int32), false, false)]
        [VariableOrValueNotEmptyRule()]
        // Context of 'Others'
        [Category("Others")]
        public VariableOrValueDataType Timeout {
            get { return this._Timeout; }
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }

        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(string), false, false)]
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
        [VariableType(typeof(string))]
        [HideIfValueIs("UseClientCertificate", false)]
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
    
        [StringNotEmptyRule()]
        [VariableType(typeof(bool), false, true)]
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
        /// Collects every reason instead of stopping at the first; the certificate check is the
        /// only one here. Example: UseClientCertificate true with FindValue null or not filled in
        /// yields one Error naming FindValue. UseClientCertificate false returns no reasons,
        /// whatever FindValue holds.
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
            return reasons.GetInvalidReasons();
        }

        /// <summary>
        /// Base state is written first, matching the order in ReadFromStream. The key strings are
        /// the contract between the two methods, so renaming a key on one side only loses that
        /// setting on load.
        /// </summary>
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue guard, unlike the
            // remaining keys. Each guarded key that a stream lacks leaves its field at the
            // initializer value; for example, StoreName stays My and useClientCertificate stays
            // false.
            this._Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            this._Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            if ((stream.ContainsValue("_canReturnNull") == true)) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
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
        /// Tells the framework which variable Run will add: one bool named by Result, with
        /// CanReturnNull passed along. A null or empty Result declares nothing.
        /// </summary>
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> definitions = new List<DataDefinition>();
            if (((Result != null) 
                        && (Result != ""))) {
                definitions.Add(new DataDefinition(Result, typeof(bool), false, CanReturnNull));
            }
            return definitions.ToArray();
        }

        /// <summary>
        /// Resolves every setting against the current process data before the call, so each run can
        /// use different variables. Any exception, including a failed cast or a missing
        /// certificate, is logged when error logging is on and then rethrown.
        /// </summary>
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                string url = ((string)(this.Url.GetValue(data)));
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, ("Url = " + url));
                }
                // The cast throws InvalidCastException if the evaluated value is not a boxed int,
                // and the catch below logs and rethrows it.
                int timeout = ((int)(this.Timeout.GetValue(data)));
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, ("Timeout = " + timeout.ToString()));
                }
                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                // A token is evaluated only when one is filled in; otherwise null reaches
                // ProxyFactory.
                if ((this._securityToken.IsFilledIn() == true)) {
                    securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // Url and Timeout are set on the proxy before any certificate is attached and
                // before the call, so the request of this run uses them.
                MyService service = ((MyService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(MyService), securityToken)));
                service.Url = url;
                service.Timeout = timeout;
                if ((this.useClientCertificate == true)) {
                    using (System.Security.Cryptography.X509Certificates.X509Store certStore = new System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation)) {
                        certStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                        // Passing true for validOnly keeps only certificates that pass validation,
                        // so an invalid match counts as not found. FindValue is evaluated per run
                        // and matched according to FindType.
                        System.Security.Cryptography.X509Certificates.X509Certificate2Collection certCollection = certStore.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                        // No valid match ends the run here, before the service is contacted.
                        if ((certCollection.Count < 1)) {
                            throw new Exception("Client Certificate is not found!");
                        }
                        // When several certificates match, only the first in the collection is
                        // attached.
                        service.ClientCertificates.Add(certCollection[0]);
                    }
                }
                // A bool return cannot be null, so Run never consults CanReturnNull; that setting
                // only reaches the definition built in GetAddedData.
                bool retVal = service.CheckAutoStart();
                data[this.Result] = retVal;
                if ((this.IsDebugEnabled == true)) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception exn) {
                if ((this.IsErrorEnabled == true)) {
                    this.LogError(data, ("Exception at Run method with message :" + exn.Message));
                }
                // Rethrowing with a bare throw keeps the original stack trace. On every failing
                // path the Result variable stays unwritten, because the assignment comes after the
                // call.
                throw;
            }
        }
    }
}
