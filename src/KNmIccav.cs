/*
 * Presents a Midas IAppServer and a set of office-monitor operations to COM clients, and forwards
 * each call to a WCF channel held in one field. Set_Appserver builds that channel and keeps its
 * two arguments, and ProgramLogin keeps its input, so that InicializaServer can rebuild the
 * channel and log in again with the same data after a link failure or timeout. Each method turns
 * COM values such as DBNull or single values into the object arrays the contract expects. It turns
 * WCF exceptions into COMException: fault text passes through unchanged, and link failures carry
 * the inactivity message. Some AS_ methods send the request once more after reconnecting, some
 * only reconnect, and the rest only rethrow.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmIccavBD
{
    /// <summary>
    /// AutoDual exposes every public member through a generated class interface as well as through
    /// IKNmIccav and IAppServer, and the ProgId is the name COM clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [GuidAttribute("76794A6D-04EE-46E2-807A-46B4F242303A")]
    [ProgIdAttribute("KNmIccavBD.KNmIccav")]
    public class KNmIccav : IKNmIccav, IAppServer, IDisposable
    {
        #region Fields
        /// <summary>
        /// Appended to the exception type name when a call fails on link loss or timeout; it tells
        /// the user that the inactivity time was exceeded and they must sign in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel proxy for every remote call. It is null until Set_Appserver runs, so earlier
        /// calls fail with a NullReferenceException that the general catch turns into a
        /// COMException.
        /// </summary>
        ServiceReference.IKNmIccavWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so that InicializaServer can log in again with
        /// identical data.
        /// </summary>
        object g_data_in = null;
        /// <summary>
        /// Output and error text of the automatic re-login; the error text becomes the message of
        /// the COMException thrown when that login fails.
        /// </summary>
        object g_data_out = null;
        string g_Txterror = null;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        string g_valueA = null;
        string g_valueB = null;

        #endregion
        #region Metodos
        
        #region AppServer (Midas)
        /// <summary>
        /// COM creation through the ProgId needs this public parameterless constructor; it opens no
        /// channel.
        /// </summary>
        public KNmIccav() { }
        /// <summary>
        /// Shared recovery step for the catch blocks: it first replaces the channel and only then
        /// logs in, because the login has to travel over the new channel and not the broken one.
        /// </summary>
        private void InicializaServer() 
        {
            this.Set_Appserver(g_valueA, g_valueB);
            // A login result of 1, which a CommunicationException or timeout inside ProgramLogin
            // also gives, is thrown as a COMException with the login's error text.
            if(this.ProgramLogin(g_data_in,out g_data_out,out g_Txterror)== 1)
               { throw new COMException(g_Txterror); }
        }
        
        /// <summary>
        /// Servicios de Aplicacion 
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, System.Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            // A null reply becomes DBNull.Value, so the COM caller gets a Null variant and not an
            // Empty one.
            Object result;
            try
            {
                //invoke webservice method
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //fix null issues
                if (result == null) { return DBNull.Value; }
            }

            catch (FaultException ex)
            {
                // Server faults keep their own message with no type name added, so the client sees
                // the server's error text as is.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch(CommunicationException cex)
            {
                // A dropped link or timeout reconnects and logs in again, but the delta is not sent
                // again: it may have been applied before the failure.
                InicializaServer();
                // The message is the exception's full type name followed directly by the
                // inactivity text, with no separator.
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
           
            // if all is well return the result
            return result;
        }
        
        /// <summary>
        /// Normalizes input before sending it. A null CommandText becomes "", and DBNull Params
        /// becomes "". Any value that is not an array is then wrapped in a one-element array:
        /// DBNull gives [""], 5 gives [5], and an object array is passed unchanged.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref Object Params, 
            ref  Object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }
            object[] parameters;
            if (Params is Object[] && (!(Params is DBNull)))
                parameters = (Object[])Params;
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            Object result;
            try
            {
                //invoke webservice method
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params is reset to "" after the call, so values the server sends back through
                // the parameters array do not reach the caller.
                Params = "";
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                // After a link failure the method reconnects, logs in again and sends the same
                // read once more. An exception from this second attempt reaches the caller as the
                // raw WCF exception, because the catch blocks below do not cover code running
                // inside a catch block.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
            }
            catch (TimeoutException)
            {
                // Timeouts take the same single retry path as link failures.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
            }

            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }

            // if all is well return the result
            return result;
        }

        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            // Declared outside the try so that the retry in the CommunicationException block can
            // resend the same array.
            object[] parameters = null;
            try
            {
                // DBNull becomes [""]. Any other value is cast to an object array, so a non-array
                // value raises InvalidCastException, and the general catch reports it as a
                // COMException.
                if (!(Data is DBNull))
                    parameters = (Object[])Data;
                else
                {
                    parameters = new object[1];
                    parameters[0] = "";

                }

                //invoke webservice method
                return com.AS_DataRequest(ProviderName, parameters);
                
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                // Only link failures reconnect and retry once, and an exception from the retry is
                // not converted. Timeouts below are rethrown without reconnecting.
                InicializaServer();
                //invoke webservice method
                return com.AS_DataRequest(ProviderName, parameters);                
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: one reconnect and retry on link failure, and no
        /// retry on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Same single reconnect-and-retry on link failure as the other AS_ read calls. OwnerData
        /// is passed by ref again on the retry.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
          
        }

        /// <summary>
        /// Follows the AS_GetParams pattern: a link failure retries once after InicializaServer,
        /// and a timeout only rethrows.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, Int32 RequestType, ref Object OwnerData) 
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A link failure reports the exception's own message instead of the
        /// inactivity text, and the session stays broken until something else calls Set_Appserver
        /// or InicializaServer.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Each call aborts the previous channel, which may be faulted, and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA,string valueB)
        {
            // Stored before the channel is built, so a later InicializaServer rebuilds with these
            // same values.
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null) { ((IClientChannel)com).Abort(); }
            // A new ServiceWrapper is created on every call, and only its Channel is kept.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIccavWCF>(valueA,valueB).Channel;
        }
       
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
       
        /// <summary>
        /// Returns 1, the failure code, with the exception text in p_txtError on link or timeout
        /// errors rather than throwing, and p_data_out becomes 0 instead of an array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login leaves this input
                // for later automatic re-logins.
                g_data_in = p_data_in;

                // The input must be an object array. DBNull or any other non-array value raises
                // InvalidCastException, and the last catch reports it with its message only.
                object[] Data =(object[])p_data_in;
                object[] outdata;
                // The server's return code is passed through; InicializaServer treats 1 as
                // failure.
                int result = com.ProgramLogin(Data, out outdata, out p_txtError);
                
                p_data_out = outdata;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException cex)
            {

                // Here the out value is a boxed integer 0, not an array, so callers must check the
                // return code before reading it.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 1;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 1;
            }

            catch (Exception ex)
            {
                // Unlike most other methods, this one reports unexpected errors with the message
                // alone and no type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        
        /// <summary>
        /// DBNull becomes [""]. The cast of any other value runs before the try, so a non-array
        /// argument escapes as InvalidCastException and not as a COMException.
        /// </summary>
        public int Generic(object pDataIN,out object pDataOUT)
        {
            object[] parameters;
            if (pDataIN is DBNull)
            {
                parameters = new object[1];
                parameters[0] = "";
            }
            else { parameters = (Object[])pDataIN; }

            try
            {
                object[] outdata;
                int result = com.Generic(parameters, out outdata);
                pDataOUT = outdata;
                return result;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                // This method neither reconnects nor retries; link failures and timeouts both
                // surface with the inactivity message.
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName+ex.Message); }
        }

        /// <summary>
        /// Like the methods after it, this one separates the type name from the message with two
        /// spaces, and it never reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        /// <summary>
        /// Plain pass-through with no reply; it converts errors the same way as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException through the general catch.
                object[] Arreglo = (object[])pArrPrograma;

                object[] outdata;
                com.BuscarPathProgramaArreglo(Arreglo,pStParams, pStTipUsua,pStCodUsua, out outdata);
                pDataOUT = outdata;

            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The input must be an object array, and the server's integer result is returned
        /// unchanged. It does not reconnect on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {


            try
            {

                object[] parameters = (Object[])pDataIN;
                int result = com.GenerarRMT(parameters);
                return result;
            }

            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        
        /// <summary>
        /// Same conversion and error handling as GenerarRMT, but the call returns nothing.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {


                object[] parameters = (Object[])pDataIN;
                com.AsignaEmpresa(parameters);

            }

            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Unlike the other monitor calls, a link failure or timeout here triggers a reconnect and
        /// re-login before the error is rethrown.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parameters = (Object[])pDataIN;
                object[] outdata;
                pStError = "";
                int result = com.EjecutarSQL(parameters, out outdata, out pStError);
                pDataOUT = outdata;
                return result;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException cex)
            {
                // On a dropped link or timeout, reconnects and logs in again but does not rerun the
                // statement, which may have reached the server before the failure.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #endregion



        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted because calling Close on a faulted WCF channel throws. A
        /// healthy channel is closed normally, which lets the session end cleanly.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if(((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        

        #endregion
    }
}
