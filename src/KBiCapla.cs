/*
 * Exposes a COM-visible object that passes each COM call, both the Midas IAppServer provider calls
 * and a set of application calls, to a session-based WCF service through one shared channel field.
 * Set_Appserver stores the host and port and builds the channel. ProgramLogin stores its input so
 * that InicializaServer can later rebuild the channel and log in again with the same data. Some
 * methods handle a CommunicationException or TimeoutException by calling InicializaServer and
 * repeating the call once; others turn it into a COMException carrying the inactivity text.
 * Set_Appserver must run first, because a call made while com is still null ends as a COMException
 * naming NullReferenceException.
 */
using KactusDiscovery;
using System;
using System.ServiceModel;
using KBiCaplaBD.ServiceReference;
using System.Runtime.InteropServices;



namespace KBiCaplaBD
{
    /// <summary>
    /// COM clients bind to this interface by its fixed GUID, so changing the GUID or the member
    /// order breaks early-bound callers.
    /// </summary>
    [Guid("A21566F1-F766-4700-A68B-6040FC77AEE4")]
    [ComVisible(true)]
    public interface IKBiCapla
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// InicializaServer treats a result of 1 from this method as a failed login and throws,
        /// while a network failure here returns 0.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        /// <summary>
        /// The service reports its error text through pStError rather than through an exception.
        /// </summary>
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }


    /// <summary>
    /// The ProgId and class GUID register this class for COM creation, and AutoDual exposes a class
    /// interface that also carries the IAppServer members.
    /// </summary>
    [Guid("6735CD54-6288-43E6-AB45-E82522794924")]
    [ProgId("KBiCaplaBD.KBiCapla")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]

    public class KBiCapla : IKBiCapla, Midas.IAppServer, IDisposable
    {
        #region Varibles Privadas
        /// <summary>
        /// The channel is shared by every call and is replaced whenever Set_Appserver runs. Abort,
        /// Close and State reach it through a cast to IClientChannel.
        /// </summary>
        IKBiCaplaWCF com;
        /// <summary>
        /// This holds the last input passed to ProgramLogin, so InicializaServer can log in again
        /// with the same data after a reconnect.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// This receives the output of the re-login done in InicializaServer, and nothing in this
        /// class reads it.
        /// </summary>
        Object g_data_out;
        /// <summary>
        /// This holds the error text returned by the re-login and becomes the message of the
        /// COMException when that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port are kept only so InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// This user-facing text follows the exception type name when a method reports a timeout or
        /// lost connection instead of retrying.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        #region Métodos de Inicializaición  IAppServer
        /// <summary>
        /// The channel is rebuilt first and the login repeated second, because a new channel starts
        /// a new service session that has no login yet.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A re-login that fails on the network returns 0 here, so no exception is raised and
            // the caller's repeated call runs on the new channel anyway.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
                
        }
       
        /// <summary>
        /// The endpoint values are kept so InicializaServer can build a new channel after a dropped
        /// connection. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;

            if (com != null) ((IClientChannel)com).Abort();

            // The contract requires a session, so this new channel carries none of the old
            // session's state until ProgramLogin runs on it.
            com = new ServiceWrapper<IKBiCaplaWCF>(host,port).Channel;
        }
        #endregion

        #region Métodos Midas.IAppServer
        /// <summary>
        /// The result is forwarded as the service returns it, except that a null result becomes
        /// DBNull.Value so the COM caller gets a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object oResult;
            try
            {
                oResult =  com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (oResult is null) { return DBNull.Value; }
                return oResult;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one, or service faults would trigger a reconnect. A fault's
                // own message is passed through without a prefix.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The call is retried once after a reconnect. An exception from the retry is not
                // caught by this try, so it leaves the method without being wrapped.
                InicializaServer();
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (oResult is null) { return DBNull.Value; }
                return oResult;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (oResult is null) { return DBNull.Value; }
                return oResult;
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, for example the type
                // name "System.InvalidCastException" followed directly by its message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as ref object[], so any COM value is first shaped into an
        /// array, and the array the service sends back is written to Params.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object oReturn;
          
            object[] aArrParams;
            // A null CommandText is sent as an empty string.
            if (CommandText is null) CommandText = "";
            // Example: a DBNull value becomes "" and is then wrapped as the one-element array
            // [""]; a value of 5 becomes [5]; an object[] is passed as it stands.
            if (Params is DBNull) Params = "";
            if (!(Params is object[]) || Params is DBNull)
            {
                aArrParams = new object[1];
                aArrParams[0] = Params;
            }
            else
            {
                aArrParams = (object[])Params;
            }

            try
            {
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aArrParams, ref  OwnerData);
                // Params gets back the array the service returns, with any output values in it.
                Params = aArrParams;
                return oReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // This retries once on a new channel with the same normalized array, so Params and
                // RecsOut come from the second call.
                InicializaServer();
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aArrParams, ref  OwnerData);
                Params = aArrParams;
                return oReturn;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aArrParams, ref  OwnerData);
                Params = aArrParams;
                return oReturn;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is cast outside the try, so a value that is neither DBNull nor object[] raises an
        /// InvalidCastException that reaches the caller unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aArrData;
            if (!(Data is DBNull))
            {
                aArrData = (object[])Data;
            }
            else
            {
                // A DBNull Data is sent as the one-element array [""].
                aArrData = new object[1];
                aArrData[0] = "";
            }

            try
            {
                return   com.AS_DataRequest(ProviderName, aArrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only a lost connection is retried here. A timeout is reported with the
                // inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aArrData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The provider list is fetched from the service, with a single reconnect-and-retry on a
        /// communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The service may update OwnerData by reference, and that value is returned to the COM
        /// caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return   com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This passes Row and RequestType through unchanged, with one reconnect-and-retry on a
        /// communication failure.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return   com.AS_RowRequest(ProviderName, Row, RequestType, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref  OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No failure is retried here. A lost connection is reported with its own message, and a
        /// timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Métodos de Ingreso
        /// <summary>
        /// This sends the login input as object[] and returns the service's status code, output
        /// array and error text unchanged when the call succeeds.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] paramIn;
            object[] paramOut;

            try
            {
                // The input is stored before the cast and the call, so the next reconnect reuses
                // it even if this attempt fails.
                g_data_in = p_data_in;
                // An input that is not an object[] throws InvalidCastException, which the last
                // catch turns into a COMException.
                paramIn = (object[])p_data_in;
                int iRetorno = com.ProgramLogin(paramIn, out paramOut, out p_txtError);
                p_data_out = paramOut;
                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A network failure is reported as a return value of 0 with the exception message
                // in p_txtError and 0 as the output, not as an exception.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        #endregion

        #region Otros Métodos
        /// <summary>
        /// A DBNull input is sent as [""]. Any other non-array input throws InvalidCastException
        /// outside the try, so it reaches the caller unwrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] aArrIn;
            if (pDataIN is DBNull)
            {
                aArrIn = new object[1];
                aArrIn[0] = "";
            }
            else aArrIn = (object[])pDataIN;


            try
            {
                object[] aArrOut;
                int iRetorno = com.Generic(aArrIn, out aArrOut);
                pDataOUT = aArrOut;
                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect: a lost connection or a timeout becomes a
                // COMException with the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
           
        }

        /// <summary>
        /// In this method and the ones after it, the type name and the message are separated by two
        /// spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
               
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry is made, so the COM client must call Set_Appserver and ProgramLogin
                // again to recover.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program code is sent unchanged. Any failure is reported as a COMException, with the
        /// inactivity text for network failures.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                    com.ActualizarSalidas(pStCodProg);
            
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast happens inside the try here, so a non-array pArrPrograma becomes a COMException
        /// prefixed with the exception type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out  object pDataOUT)
        {
            try
            {
                object[] aArrProgram = (object[])pArrPrograma;
                object[] aArrOut;
                com.BuscarPathProgramaArreglo(aArrProgram, pStParams, pStTipUsua, pStCodUsua, out aArrOut);
                pDataOUT = aArrOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The service's integer result is returned unchanged. A non-array input becomes a
        /// COMException through the last catch.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aArrIn = (object[])pDataIN;

                return com.GenerarRMT(aArrIn);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The input must be an object[]. Network failures are not retried.
        /// </summary>
        public void AsignaEmpresa(object  pDataIN)
        {
            try
            {
                object[] aArrIn = (object[])pDataIN;
                   com.AsignaEmpresa( aArrIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This is one of the calls that reconnect and retry on both a lost connection and a
        /// timeout. pStError carries the service's error text when the call itself succeeds.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out  string pStError)
        {

            try
            {
                object[] aArrIn = (object[])pDataIN;
                object[] aArrOut;
                int iRetorno = com.EjecutarSQL(aArrIn, out aArrOut, out  pStError);
                pDataOUT = aArrOut;
                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the locals declared in the try block are not in
                // scope inside this catch block.
                object[] aArrIn = (object[])pDataIN;
                object[] aArrOut;
                int iRetorno = com.EjecutarSQL(aArrIn, out aArrOut, out  pStError);
                pDataOUT = aArrOut;
                return iRetorno;
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is handled the same way as a lost connection: one reconnect, then a
                // single repeat of the call.
                InicializaServer();
                object[] aArrIn = (object[])pDataIN;
                object[] aArrOut;
                int iRetorno = com.EjecutarSQL(aArrIn, out aArrOut, out  pStError);
                pDataOUT = aArrOut;
                return iRetorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        /// <summary>
        ///Implementa el Dispose
        /// </summary>
        public void Dispose()
        {
            // Close on a faulted channel throws, so a faulted channel is aborted and any other
            // channel is closed normally.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {
           
        }
    }
}
