using System.ServiceModel;
using System;

namespace KBiCaplaBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBiCaplaWCF", SessionMode = SessionMode.Required)]
    public interface IKBiCaplaWCF
    {

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_GetParams", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AS_Execute", ReplyAction = "http://kactus/IKBiCaplaWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/ProgramLogin", ReplyAction = "http://kactus/IKBiCaplaWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/Generic", ReplyAction = "http://kactus/IKBiCaplaWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKBiCaplaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBiCaplaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBiCaplaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/GenerarRMT", ReplyAction = "http://kactus/IKBiCaplaWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKBiCaplaWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBiCaplaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKBiCaplaWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
