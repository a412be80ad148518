/*
 * Calls the CheckTimeoutsAndEscalations operation of a MyService web service proxy as a
 * single-path workflow step and stores its bool answer in the workflow data under the variable
 * named by Result. Designer-set properties hold the URL, timeout, an optional proxy security token
 * and an optional client certificate lookup. WriteToStream and ReadFromStream persist these
 * settings under fixed string keys, and GetAddedData declares the output variable for later steps.
 * Run resolves each setting against the incoming IData, configures the proxy, attaches a
 * certificate if asked, calls the service and writes the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;

using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Components.Default.Security;

namespace MyServiceDynamicService {
  [VirtuosoComponentDescription]
  [PropertyPageOrder("Configuration", "Advanced", "Settings")]
  [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
  [PropertyPageJoin("Directory Service", "Session")]
  [PropertyPageJoin("Advanced", "Others")]
  [PropertyPageJoin("Params Usage", "input params", "output params")]
  [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
  public class CheckTimeoutsAndEscalationsComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
  {
    #region Fields
    /// <summary>
    /// Timeout handed to the proxy, 30000 unless the designer changes it; its rule attribute keeps
    /// it from being left empty.
    /// </summary>
    private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
    private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
    /// <summary>
    /// Optional token; Run passes it to ProxyFactory only when it is filled in, and passes null
    /// otherwise.
    /// </summary>
    private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
    /// <summary>
    /// When true, Run searches the store given by _StoreName and _StoreLocation with _FindType and
    /// the resolved _FindValue; the defaults search the current user's personal store by subject
    /// name.
    /// </summary>
    private bool useClientCertificate = false;
    private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
    private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
    private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
    private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));

// used fields (output parameters)
    private bool _canReturnNull = false;
    /// <summary>
    /// Name of the workflow variable that receives the bool result; by default it is the class name
    /// plus "Result", i.e. "CheckTimeoutsAndEscalationsComponentResult".
    /// </summary>
    private string _Result = $"{nameof(CheckTimeoutsAndEscalationsComponent)}Result";

    #endregion

    #region Constructor

    public CheckTimeoutsAndEscalationsComponent()
    {
      // The URL default is set only in design mode; at run time the URL comes from the settings
      // that ReadFromStream loads.
      if(DesignMode.IsInDesignMode)
      {
        Url.DefaultValue = "http://service-host.example/email_modul_2/MyService.asmx";
      }
    }

    #endregion

    #region Variable Properties
    /// <summary>
    /// Run resolves this with GetValue(data) and unboxes it to int, so a bound variable that holds
    /// anything but an Int32 throws at that cast.
    /// </summary>
    [VariableType(typeof(System.Int32), isArray: false, forceOutput: false)]
    [VariableOrValueNotEmptyRuleAttribute]
    [Category("Others")]
    public VariableOrValueDataType Timeout
    {
      get
      {
        return this._Timeout;
      }
      set
      {
        this._Timeout = value;
        IsValid();
      }
    }

    #endregion

    #region Variable Properties
    [VariableType(typeof(System.String), isArray: false, forceOutput: false)]
    [VariableOrValueNotEmptyRuleAttribute]
    [Category("relative url")]
    public VariableOrValueDataType Url
    {
      get
      {
        return this._Url;
      }
      set
      {
        this._Url = value;
        IsValid();
      }
    }

    [Category("Security")]
    [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
    public VariableOrValueDataType SecurityToken
    {
      get
      {
        return this._securityToken;
      }
      set
      {
        this._securityToken = value;
        IsValid();
      }
    }

    /// <summary>
    /// Switching this shows or hides the four certificate properties via HideIfValueIs and decides
    /// whether RunValidation checks FindValue.
    /// </summary>
    [Category("Client Certificate")]
    [PropertyIndex(0)]
    public bool UseClientCertificate        {
      get {
        return this.useClientCertificate;
      }
      set {
        this.useClientCertificate = value;
        IsValid();
      }
    }

    [Category("Client Certificate")]
    [PropertyIndex(1)]
    [HideIfValueIs("UseClientCertificate", false)]
    public System.Security.Cryptography.X509Certificates.StoreName StoreName {
      get {
        return this._StoreName ;
      }
      set {
            this._StoreName = value;
        }
    }

    [Category("Client Certificate")]
    [PropertyIndex(2)]
    [HideIfValueIs("UseClientCertificate", false)]
    public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
      get {
        return this._StoreLocation;
      }
      set {
            this._StoreLocation = value;
        }
    }

    [Category("Client Certificate")]
    [PropertyIndex(3)]
    [HideIfValueIs("UseClientCertificate", false)]
    public System.Security.Cryptography.X509Certificates.X509FindType FindType {
      get {
        return this._FindType;
      }
      set {
            this._FindType = value;
        }
    }

    [Category("Client Certificate")]
    [PropertyIndex(4)]
    [VariableType(typeof(System.String))]
    [HideIfValueIs("UseClientCertificate", false)]
    public VariableOrValueDataType FindValue {
      get {
        return this._FindValue;
      }
      set {
        this._FindValue = value;
        IsValid();
      }
    }
    #endregion

    #region Output properties
    /// <summary>
    /// Given to the DataDefinition in GetAddedData as its nullability flag; Run writes the bool
    /// result without consulting it.
    /// </summary>
    [PropertyIndex(0)]
    [Category("outputs")]
    public bool CanReturnNull
    {
      get
      {
        return this._canReturnNull;
      }
      set
      {
        this._canReturnNull = value;
        IsValid();
      }
    }

    /// <summary>
    /// An empty name fails StringNotEmptyRule and also makes GetAddedData declare no output.
    /// </summary>
    [VariableType(typeof(bool), isArray: false, forceOutput: true)]
    [Category("outputs")]
    [StringNotEmptyRule]
    [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
    public string Result
    {
      get
      {
        return this._Result;
      }
      set
      {
        this._Result = value;
        IsValid();
      }
    }

    #endregion

    #region Validation

    /// <summary>
    /// The only rule here: with client certificates enabled, a null or unfilled FindValue gives an
    /// Error-level reason pointing at the FindValue property; with certificates off the list stays
    /// empty.
    /// </summary>
    protected override InvalidReason[] RunValidation()
    {
      InvalidReasonsList result = new InvalidReasonsList();

      if (useClientCertificate) {
        if ((FindValue == null) || !FindValue.IsFilledIn()) {
          result.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Error, new [] {"FindValue"}));
        }
      }


      return result.GetInvalidReasons();
    }

    #endregion

    #region Storing

    /// <summary>
    /// Each setting goes out under a string key that ReadFromStream must use unchanged; a renamed
    /// key means the saved value is not found on load.
    /// </summary>
    public override void WriteToStream(ObjectWriteStream stream)
    {
      base.WriteToStream(stream);
      stream.AddValue("_Url", this._Url);
      stream.AddValue("_Timeout", this._Timeout);
      stream.AddValue("_canReturnNull", this._canReturnNull);
      stream.AddValue("_Result", this._Result);

      stream.AddValue("StoreName",this._StoreName);
      stream.AddValue("StoreLocation",this._StoreLocation);
      stream.AddValue("FindType",this._FindType);
      stream.AddValue("FindValue",this._FindValue);
      stream.AddValue("useClientCertificate",this.useClientCertificate);
      stream.AddValue("_securityToken",this._securityToken);
    }

    public override void ReadFromStream(ObjectReadStream stream)
    {
      // _Url, _Timeout and _Result are read without a presence check, while the later keys are
      // read only when present, so a stream without them leaves the field initializer values in
      // place, for example StoreName My and useClientCertificate false.
      base.ReadFromStream(stream);
      this._Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof (VariableOrValueDataType));
      this._Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof (VariableOrValueDataType));
      if (stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
      this._Result = (string) stream.GetValue("_Result", typeof (string));

      if (stream.ContainsValue("StoreName")) this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
      if (stream.ContainsValue("StoreLocation")) this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
      if (stream.ContainsValue("FindType")) this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
      if (stream.ContainsValue("FindValue")) this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
      if (stream.ContainsValue("useClientCertificate")) this.useClientCertificate = stream.GetBoolean("useClientCertificate");
      if (stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType) stream.GetValue("_securityToken", typeof (VariableOrValueDataType));
    }

    /// <summary>
    /// Declares the single output for downstream steps: with Result "X" and CanReturnNull false it
    /// returns one non-array bool definition named X; a null or empty Result returns an empty
    /// array.
    /// </summary>
    public DataDefinition[] GetAddedData()
    {
      List<DataDefinition> list = new List<DataDefinition>();
        if (Result != null && Result != "")
        {
           list.Add(new DataDefinition(Result, typeof(bool), false, CanReturnNull));
        }

        return list.ToArray();
    }

   #endregion

    #region Run method

    /// <summary>
    /// Settings are resolved from data first, then the proxy is built and its Url, Timeout and
    /// certificate are set before the service call, since the call uses whatever the proxy holds at
    /// that moment.
    /// </summary>
    public override void Run(IData data)
    {

      try
      {




        // Cast to string; a variable bound to another type throws here, and the catch below logs
        // and rethrows it.
        string url = (string) this.Url.GetValue(data);


        if (this.IsDebugEnabled)
        {
          this.LogDebug(data, "Url = " + url);
        }




        int timeout = (System.Int32) this.Timeout.GetValue(data);


        if (this.IsDebugEnabled)
        {
          this.LogDebug(data, "Timeout = " + timeout.ToString());
        }


        ProxySecurityToken proxyToken = null;
          if (this._securityToken.IsFilledIn())
        proxyToken = (ProxySecurityToken)this._securityToken.GetValue(data);
        // create proxy
          var proxy = (MyService)ProxyFactory.GetProxy(typeof(MyService), proxyToken);

        proxy.Url = url;
        proxy.Timeout = timeout;




   if (this.useClientCertificate) {
          // The using block disposes the store after the lookup, while the chosen certificate
          // stays referenced by proxy.ClientCertificates.
          using (System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName, StoreLocation)) {
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            // validOnly is true, so certificates that fail validation are not returned; with
            // several matches only the first is attached.
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection cert = store.Certificates.Find(FindType, (this.FindValue.GetValue(data)), true);
            // No match ends the run with this exception, which the catch below logs and rethrows.
            if (cert.Count < 1)
              throw new System.Exception ("Client Certificate is not found!");
            proxy.ClientCertificates.Add(cert[0]);
          }
        }


        bool runResult = proxy.CheckTimeoutsAndEscalations ();

        // The bool goes under the configured name, e.g.
        // data["CheckTimeoutsAndEscalationsComponentResult"] = true.
        data[Result] = runResult;


        if (this.IsDebugEnabled)
        {
          this.LogDebug(data, "done!");
        }
      }
      catch(Exception e)
      {

        // Only the message is logged; throw; then passes the original exception with its stack
        // trace to the caller.
        if (this.IsErrorEnabled)
        {
          this.LogError(data, "Exception at Run method with message :" + e.Message);
        }

        throw;
      }
    }


    #endregion
  }
}
