/*
 * Exposes a remote WCF service to COM callers. Each public method reshapes COM variant arguments,
 * such as DBNull or boxed arrays, into the object[] forms the IKNmHsuelWCF contract expects. It
 * then forwards the call through the channel held in com and turns failures into COMException.
 * Set_Appserver must run first to build the channel and remember the endpoint, and ProgramLogin
 * records the login data. Several methods handle a lost connection by calling InicializaServer,
 * which rebuilds the channel, replays the stored login and lets the method repeat its call once.
 * Dispose closes or aborts the channel at the end.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using Midas;
using System.Runtime.InteropServices;
using KNmHsuelBD.ServiceReference;

namespace KNmHsuelBD
{
    /// <summary>
    /// The GUID and ProgId identify this class to COM. AutoDual exposes every public member through
    /// a generated dual interface, so changing public members changes what COM clients bind to.
    /// </summary>
    [Guid("841BB6F0-21AC-4BE7-9FC1-0ECCDD3D7885")]
    [ComVisible(true)]
    [ProgId("KNmHsuelBD.KNmHsuel")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmHsuel : IDataGateway, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a timeout or lost connection is reported. It
        /// tells the user the inactivity time was exceeded and asks them to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel proxy to the service. It is null until Set_Appserver runs and is replaced on
        /// each reconnect. A call made before Set_Appserver raises NullReferenceException, which
        /// the general catch turns into COMException.
        /// </summary>
        IKNmHsuelWCF com;
        /// <summary>
        /// Input from the last ProgramLogin, kept so InicializaServer can replay the same login
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing here reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login, which InicializaServer raises when that
        /// login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port remembered by Set_Appserver so a reconnect can reach the same endpoint.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Retries once after a communication error or timeout. A null result becomes DBNull.Value
        /// so the COM caller receives a null variant. If the retry fails too, its exception leaves
        /// the method unchanged, because a throw inside a catch block is not handled by the sibling
        /// catches.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var variant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return variant == null ? DBNull.Value : variant;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so it must be caught before
                // it. Faults raised by the service are reported with their message and are not
                // retried.
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and logs in again before repeating the call with the same arguments.
                InicializaServer();
                var variant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return variant == null ? DBNull.Value : variant;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var variant = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return variant == null ? DBNull.Value : variant;
            }
            catch (Exception e)
            {
                // The type name is prefixed so the COM caller can tell what kind of local failure
                // occurred.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "", and Params
        /// is always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "", which the next step wraps, so the service receives [""].
            if (Params is DBNull)
                Params = "";
            object[] aParams;
            // An array passes through unchanged; any other value is wrapped. For example, Params =
            // 5 is sent as [5].
            if (Params is object[])
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }

            try
            {
                var rValor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // The caller's Params is reset to "" after a successful call. It never receives
                // the array the service may have returned through the ref argument.
                Params = "";
                return rValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                var rValor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return rValor;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var rValor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return rValor;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A DBNull argument is sent as [""]. Any other value is cast to object[] before the try,
        /// so a non-array raises InvalidCastException directly instead of COMException. A null
        /// argument passes through as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;
            if (!(Data is DBNull))
                aData = (object[])Data;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same policy as AS_DataRequest: reconnect and retry on connection loss, and no
        /// retry on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same retry policy as AS_GetProviderNames. OwnerData passes through by reference
        /// in both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same retry policy as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. A lost connection is reported with the exception's own message, not with
        /// Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code, which InicializaServer treats as failure when it
        /// equals 1. Connection problems do not throw; they produce 1 and the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that fails the cast is what a later
                // reconnect replays.
                g_data_in = p_data_in;
                object[] aDataIN = (object[])p_data_in;

                object[] aDataOut;
                var rValor = com.ProgramLogin(aDataIN, out aDataOut, out p_txtError);
                p_data_out = aDataOut;

                return rValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Out parameters must be assigned before returning. The output becomes boxed 0 and
                // the error text comes from the exception, mirroring a login rejected with 1.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception e)
            {
                // Other failures, including a non-array input, are rethrown as COMException
                // without the type-name prefix used elsewhere.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as [""]. The cast of any other value happens before the try, so a
        /// bad shape escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] aData;
            if (pDataIN is DBNull)
            {
                aData = new object[1];
                aData[0] = "";
            }
            else
                aData = (object[])pDataIN;
            try
            {
                object[] aDataOut;
                var rValor = com.Generic(aData, out aDataOut);
                pDataOUT = aDataOut;
                return rValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry here. Both a lost connection and a timeout are reported as a session
                // expiry with Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the date reported by the service. It never retries, and every message joins the
        /// type name and text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget call with the same no-retry error mapping as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array is cast to object[] inside the try, so a wrong shape is reported as
        /// COMException. The service's array is returned to the caller as a boxed variant.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var aArrPrograma = (object[])pArrPrograma;
                object[] aDataOut;
                com.BuscarPathProgramaArreglo(aArrPrograma, pStParams, pStTipUsua, pStCodUsua, out aDataOut);
                pDataOUT = aDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. Casting and error mapping follow
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var aDataIN = (object[])pDataIN;
                return com.GenerarRMT(aDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the array with no return value, using the same mapping as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var aDataIN = (object[])pDataIN;
                com.AsignaEmpresa(aDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Both a lost connection and a timeout trigger one reconnect and one retry. The cast is
        /// repeated in each catch because locals declared in the try are out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var aDataIN = (object[])pDataIN;
                object[] aDataOut;
                int rValor = com.EjecutarSQL(aDataIN, out aDataOut, out pStError);
                pDataOUT = aDataOut;
                return rValor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                var aDataIN = (object[])pDataIN;
                object[] aDataOut;
                int rValor = com.EjecutarSQL(aDataIN, out aDataOut, out pStError);
                pDataOUT = aDataOut;
                return rValor;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var aDataIN = (object[])pDataIN;
                object[] aDataOut;
                int rValor = com.EjecutarSQL(aDataIN, out aDataOut, out pStError);
                pDataOUT = aDataOut;
                return rValor;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Requires a prior Set_Appserver and ProgramLogin, since it reuses g_host, g_port and
        /// g_data_in. If they were never set, the replay runs with null values.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin converts its own connection errors into 1, so a failed replay surfaces
            // here as COMException carrying that error text. A fault raised during the replay
            // propagates from ProgramLogin itself.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records the endpoint first so later reconnects can reuse it, then replaces com with a
        /// fresh channel.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IKNmHsuelWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the channel currently held in com is closed.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // WCF channel proxies implement IClientChannel, which exposes State, Abort and
                // Close.
                var channel = (IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }

    /// <summary>
    /// COM-visible contract for the gateway's own operations. The AS_ methods are not part of it
    /// and reach COM through the class's AutoDual interface.
    /// </summary>
    [Guid("F6AFE2C2-A242-449B-928A-AEDCA91C890E")]
    [ComVisible(true)]
    public interface IDataGateway
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
