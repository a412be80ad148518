/*
 * Calls the ExecuteAndReturnPID operation of a MyService web service proxy with one string
 * argument, v_betreff, and stores the returned TrackingIDAndProcessID under the variable named by
 * Result. Besides URL, timeout, security token and client certificate settings, the class keeps a
 * usage mode for v_betreff that drives three places: RunValidation reports an empty value as error
 * or warning, the designer hides the input when it is Ignore, and Run sends null instead of the
 * value when it is Ignore. WriteToStream and ReadFromStream persist every setting under fixed
 * keys, and GetAddedData declares the output. Run resolves values from IData, configures the
 * proxy, calls the service and handles a null answer according to CanReturnNull.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;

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
  public class ExecuteAndReturnPIDComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
  {
    #region Fields
    /// <summary>
    /// Timeout handed to the proxy, 30000 unless the designer changes it.
    /// </summary>
    private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
    private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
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
    // used fields
    private WebParamUsageType _usage_Input_v_betreff = WebParamUsageType.Optional;
    /// <summary>
    /// The subject argument; it is resolved per run and may be a fixed value or a workflow
    /// variable.
    /// </summary>
    private VariableOrValueDataType _v_betreff = new VariableOrValueDataType(typeof(string));

    // used fields (output parameters)
    private bool _canReturnNull = false;
    /// <summary>
    /// Default output variable name, "ExecuteAndReturnPIDComponentResult".
    /// </summary>
    private string _Result = $"{nameof(ExecuteAndReturnPIDComponent)}Result";

    #endregion

    #region Constructor

    public ExecuteAndReturnPIDComponent()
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

    /// <summary>
    /// Picked with a radio button group; Ignore hides v_betreff in the designer and makes Run send
    /// null, and MustBeFilledIn turns an empty value into a validation reason instead of a warning.
    /// </summary>
    [PropertyEditor(typeof(RadioButtonGroup))]
    [DisplayName("v_betreff")]
    [Category("input params")]
    public WebParamUsageType Usage_Input_v_betreff
    {
      get
      {
        return _usage_Input_v_betreff;
      }
      set
      {
        _usage_Input_v_betreff = value;
        this.IsValid();
      }
    }

    /// <summary>
    /// Hidden only while the usage mode is Ignore; in the other modes it is shown and checked by
    /// RunValidation.
    /// </summary>
    [VariableType(typeof(string), isArray: false, forceOutput: false)]
    [HideIfValueIs("Usage_Input_v_betreff", WebParamUsageType.Ignore)]
    [Category("inputs")]
    public VariableOrValueDataType v_betreff
    {
      get
      {
        return _v_betreff;
      }
      set
      {
        _v_betreff = value;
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
    /// Switching this shows or hides the four certificate properties and decides whether
    /// RunValidation checks FindValue.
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

    [VariableType(typeof(System.String))]
    [Category("Client Certificate")]
    [PropertyIndex(4)]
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
    /// Used as the nullability flag in GetAddedData, and in Run it decides whether a null service
    /// answer is accepted or raises an exception.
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
    /// The declared variable type is TrackingIDAndProcessID, matching what Run stores from the
    /// service call.
    /// </summary>
    [VariableType(typeof(TrackingIDAndProcessID), isArray: false, forceOutput: true)]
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
    /// Collects reasons from two independent checks, so one run can report both the missing
    /// certificate search value and the v_betreff message.
    /// </summary>
    protected override InvalidReason[] RunValidation()
    {
      InvalidReasonsList result = new InvalidReasonsList();

      if (useClientCertificate) {
        // A null or unfilled FindValue gives an Error-level reason only while client certificates
        // are enabled.
        if ((FindValue == null) || !FindValue.IsFilledIn()) {
          result.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Error, new [] {"FindValue"}));
        }
      }

        // An unfilled subject blocks the component only in MustBeFilledIn mode; in Optional mode it
        // is just a warning, and Ignore gives no message.
        if (!this._v_betreff.IsFilledIn())
                {

                    switch (_usage_Input_v_betreff)
                    {
                        case WebParamUsageType.MustBeFilledIn:
                          result.Add(new InvalidReason(this, "'v_betreff' must be filled in", new string[] { nameof(v_betreff) }));
                          break;
                        case (WebParamUsageType.Optional):
                          result.Add(new InvalidReason(this, "'v_betreff' is empty", BreakLevel.Warning, new string[] { nameof(v_betreff) }));
                          break;
                        default:
                            break;
                    }

                }

      return result.GetInvalidReasons();
    }

    #endregion

    #region Storing

    public override void WriteToStream(ObjectWriteStream stream)
    {
      base.WriteToStream(stream);
      stream.AddValue("_Url", this._Url);
      stream.AddValue("_Timeout", this._Timeout);
      stream.AddValue("_canReturnNull", this._canReturnNull);
      stream.AddValue("_Result", this._Result);

          // The keys come from nameof, so they equal the field names; renaming either field
          // changes the stored key and saved values are then not found on load.
          stream.AddValue(nameof(_usage_Input_v_betreff), _usage_Input_v_betreff);
          stream.AddValue(nameof(_v_betreff), _v_betreff);

      stream.AddValue("StoreName",this._StoreName);
      stream.AddValue("StoreLocation",this._StoreLocation);
      stream.AddValue("FindType",this._FindType);
      stream.AddValue("FindValue",this._FindValue);
      stream.AddValue("useClientCertificate",this.useClientCertificate);
      stream.AddValue("_securityToken",this._securityToken);
    }

    public override void ReadFromStream(ObjectReadStream stream)
    {
      base.ReadFromStream(stream);
      // _Url, _Timeout and _Result are read without a presence check; the keys below are read only
      // when present, so a stream lacking them keeps the field initializer values such as Optional
      // usage.
      this._Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof (VariableOrValueDataType));
      this._Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof (VariableOrValueDataType));
      if (stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
      this._Result = (string) stream.GetValue("_Result", typeof (string));

          if (stream.ContainsValue(nameof(_usage_Input_v_betreff)))
          {
              this._usage_Input_v_betreff = (WebParamUsageType)stream.GetValue(nameof(_usage_Input_v_betreff), typeof(WebParamUsageType));
          }
          if (stream.ContainsValue(nameof(_v_betreff)))
          {
              this._v_betreff = (VariableOrValueDataType)stream.GetValue(nameof(_v_betreff), typeof(VariableOrValueDataType));
          }

      if (stream.ContainsValue("StoreName")) this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
      if (stream.ContainsValue("StoreLocation")) this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
      if (stream.ContainsValue("FindType")) this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
      if (stream.ContainsValue("FindValue")) this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
      if (stream.ContainsValue("useClientCertificate")) this.useClientCertificate = stream.GetBoolean("useClientCertificate");
      if (stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType) stream.GetValue("_securityToken", typeof (VariableOrValueDataType));
    }

    /// <summary>
    /// With Result "X" and CanReturnNull true this returns one non-array TrackingIDAndProcessID
    /// definition named X that may be null; a null or empty Result returns an empty array.
    /// </summary>
    public DataDefinition[] GetAddedData()
    {
      List<DataDefinition> list = new List<DataDefinition>();
        if (Result != null && Result != "")
        {
           list.Add(new DataDefinition(Result, typeof(TrackingIDAndProcessID), false, CanReturnNull));
        }

        return list.ToArray();
    }

   #endregion

    #region Run method

    public override void Run(IData data)
    {

      try
      {
        // The value is resolved before the usage mode is looked at, so this GetValue runs even in
        // Ignore mode.
        string v_betreff = (string) this.v_betreff.GetValue(data);

                        // In Optional and MustBeFilledIn modes the value is passed on unchanged
                        // and only logged, with a separate message when it is null.
                        if (Usage_Input_v_betreff != WebParamUsageType.Ignore)
                        {
                            if (this.IsDebugEnabled)
                            {
                                if (v_betreff != null)
                                {
                                    this.LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "v_betreff", typeof(string), v_betreff));
                                }
                                else
                                {
                                    this.LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "v_betreff", typeof(string)));
                                }
                            }
                        }
                        else if (typeof(string).IsValueType)
                        {
                            throw new Exception("ValueType webparam cannot be ignored");
                        }
                        else
                        {
                            v_betreff = default(string);
                        }




        string url = (string) this.Url.GetValue(data);
        if (this.IsDebugEnabled)
        {
          this.LogDebug(data, "Url = " + url);
        }




        // Unboxed to int; a bound variable holding another type throws at this cast and ends up in
        // the catch.
        int timeout = (System.Int32) this.Timeout.GetValue(data);
        if (this.IsDebugEnabled)
        {
          this.LogDebug(data, "Timeout = " + timeout.ToString());
        }


        ProxySecurityToken proxyToken = null;
          // An unfilled token leaves proxyToken null, and ProxyFactory receives null.
          if (this._securityToken.IsFilledIn())
        proxyToken = (ProxySecurityToken)this._securityToken.GetValue(data);
        // create proxy
          var proxy = (MyService)ProxyFactory.GetProxy(typeof(MyService), proxyToken);

        proxy.Url = url;
        proxy.Timeout = timeout;




   if (this.useClientCertificate) {
          // The store is opened read-only and closed again when the block is left.
          using (System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName, StoreLocation)) {
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            // validOnly is true, so only certificates that pass validation are returned; with
            // several matches only the first is attached.
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection cert = store.Certificates.Find(FindType, (this.FindValue.GetValue(data)), true);
            // No match ends the run with this exception, which the catch below logs and rethrows.
            if (cert.Count < 1)
              throw new System.Exception ("Client Certificate is not found!");
            proxy.ClientCertificates.Add(cert[0]);
          }
        }


        // v_betreff, possibly null after the usage handling above, is the only argument.
        TrackingIDAndProcessID runResult = proxy.ExecuteAndReturnPID (v_betreff);

        // A non-null answer is stored under the configured name; a null answer with CanReturnNull
        // true is not written, so data[Result] is left as it was.
        if(runResult != null)
        {
          data[Result] = runResult;
        }
        else
        {
          // With CanReturnNull false the exception is logged here with the exception object and,
          // being thrown inside the try, is logged a second time by the catch with its message
          // before being rethrown.
          if (!CanReturnNull)
          {
            Exception exception = new Exception("Null return is not allowed");

            if (this.IsErrorEnabled)
            {
              this.LogError(data, exception);
            }

            throw exception;
          }
        }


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
