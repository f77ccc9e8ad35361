namespace BridaRel.SyncService.ServiceReferenceSync {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
    public partial class TechnicalFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserMessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string UserMessage {
            get {
                return this.UserMessageField;
            }
            set {
                this.UserMessageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
    public partial class BusinessFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserMessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string UserMessage {
            get {
                return this.UserMessageField;
            }
            set {
                this.UserMessageField = value;
            }
        }
    }
}

namespace BridaRel.SyncService.ServiceReferenceSync {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReferenceSync.IServiceSync")]
    public interface IServiceSync {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/InitRemoteSyncProcess", ReplyAction="http://tempuri.org/IServiceSync/InitRemoteSyncProcessResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/InitRemoteSyncProcessBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/InitRemoteSyncProcessTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int InitRemoteSyncProcess(out string RemoteLinkValidationCode, out bool FirmwareUpdate, out bool DeviceLibUpdate, string SerialNumber, byte ProductFamilyID, byte ProductID, byte ProductOption, byte FirmwareVersionMajor, byte FirmwareVersionMinor, int FirmwareCRC, byte DeviceLibVersionMajor, byte DeviceLibVersionMinor, int DeviceLibCRC, string ComputerOSType, string ComputerOSVersion, byte SyncProgramVersionMajor, byte SyncProgramVersionMinor);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/CheckRemoteLinkRequestValidation", ReplyAction="http://tempuri.org/IServiceSync/CheckRemoteLinkRequestValidationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/CheckRemoteLinkRequestValidationBusinessFaultFault" +
            "", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/CheckRemoteLinkRequestValidationTechnicalFaultFault" +
            "", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int CheckRemoteLinkRequestValidation(out bool Validated, string SerialNumber, string RemoteLinkValidationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/GetRemoteFirmware", ReplyAction="http://tempuri.org/IServiceSync/GetRemoteFirmwareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/GetRemoteFirmwareBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/GetRemoteFirmwareTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int GetRemoteFirmware(out byte[] Data, string SerialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/GetRemoteDeviceLib", ReplyAction="http://tempuri.org/IServiceSync/GetRemoteDeviceLibResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/GetRemoteDeviceLibBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/GetRemoteDeviceLibTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int GetRemoteDeviceLib(out byte[] Data, string SerialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/SetRemoteData", ReplyAction="http://tempuri.org/IServiceSync/SetRemoteDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/SetRemoteDataBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/SetRemoteDataTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int SetRemoteData(string SerialNumber, byte[] LiveRecords);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/GetRemoteLib", ReplyAction="http://tempuri.org/IServiceSync/GetRemoteLibResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/GetRemoteLibBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/GetRemoteLibTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int GetRemoteLib(out byte[] Data, string SerialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/GetRemoteScript", ReplyAction="http://tempuri.org/IServiceSync/GetRemoteScriptResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/GetRemoteScriptBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/GetRemoteScriptTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int GetRemoteScript(out byte[] Data, string SerialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceSync/SetRemoteScriptResult", ReplyAction="http://tempuri.org/IServiceSync/SetRemoteScriptResultResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.BusinessFault), Action="http://tempuri.org/IServiceSync/SetRemoteScriptResultBusinessFaultFault", Name="BusinessFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        [System.ServiceModel.FaultContractAttribute(typeof(BridaRel.SyncService.ServiceReferenceSync.TechnicalFault), Action="http://tempuri.org/IServiceSync/SetRemoteScriptResultTechnicalFaultFault", Name="TechnicalFault", Namespace="http://schemas.datacontract.org/2004/07/BridaRel.WCF.Exception")]
        int SetRemoteScriptResult(string SerialNumber, byte[] Data);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceSyncChannel : BridaRel.SyncService.ServiceReferenceSync.IServiceSync, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceSyncClient : System.ServiceModel.ClientBase<BridaRel.SyncService.ServiceReferenceSync.IServiceSync>, BridaRel.SyncService.ServiceReferenceSync.IServiceSync {
        
        public ServiceSyncClient() {
        }
        
        public int InitRemoteSyncProcess(out string RemoteLinkValidationCode, out bool FirmwareUpdate, out bool DeviceLibUpdate, string SerialNumber, byte ProductFamilyID, byte ProductID, byte ProductOption, byte FirmwareVersionMajor, byte FirmwareVersionMinor, int FirmwareCRC, byte DeviceLibVersionMajor, byte DeviceLibVersionMinor, int DeviceLibCRC, string ComputerOSType, string ComputerOSVersion, byte SyncProgramVersionMajor, byte SyncProgramVersionMinor) {
            return base.Channel.InitRemoteSyncProcess(out RemoteLinkValidationCode, out FirmwareUpdate, out DeviceLibUpdate, SerialNumber, ProductFamilyID, ProductID, ProductOption, FirmwareVersionMajor, FirmwareVersionMinor, FirmwareCRC, DeviceLibVersionMajor, DeviceLibVersionMinor, DeviceLibCRC, ComputerOSType, ComputerOSVersion, SyncProgramVersionMajor, SyncProgramVersionMinor);
        }
        
        public int CheckRemoteLinkRequestValidation(out bool Validated, string SerialNumber, string RemoteLinkValidationCode) {
            return base.Channel.CheckRemoteLinkRequestValidation(out Validated, SerialNumber, RemoteLinkValidationCode);
        }
        
        public int GetRemoteFirmware(out byte[] Data, string SerialNumber) {
            return base.Channel.GetRemoteFirmware(out Data, SerialNumber);
        }
        
        public int GetRemoteDeviceLib(out byte[] Data, string SerialNumber) {
            return base.Channel.GetRemoteDeviceLib(out Data, SerialNumber);
        }
        
        public int SetRemoteData(string SerialNumber, byte[] LiveRecords) {
            return base.Channel.SetRemoteData(SerialNumber, LiveRecords);
        }
        
        public int GetRemoteLib(out byte[] Data, string SerialNumber) {
            return base.Channel.GetRemoteLib(out Data, SerialNumber);
        }
        
        public int GetRemoteScript(out byte[] Data, string SerialNumber) {
            return base.Channel.GetRemoteScript(out Data, SerialNumber);
        }
        
        public int SetRemoteScriptResult(string SerialNumber, byte[] Data) {
            return base.Channel.SetRemoteScriptResult(SerialNumber, Data);
        }
    }
}
