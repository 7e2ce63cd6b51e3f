/*
 * Adapts a WCF client channel to COM. Most public methods forward to the operation of the same
 * name on the channel in com, turning COM-style inputs such as DBNull or a single value into the
 * object arrays the contract expects. Set_Appserver must run first to build that channel.
 * ProgramLogin should run next, because it records the login data that InicializaServer replays
 * when a lost connection forces a new channel and session. Some methods retry once after that
 * reconnect and the rest only report. Failures mostly surface as COMException with the exception
 * type name plus the server message or Message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmLorrevexBD.ServiceReference;
using KactusDiscovery;
using Midas;


namespace KNmLorrevexBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7FD2AD5D-550F-498D-9423-9137A3F734CB")]
    [ProgId("KNmLorrevexBD.KNmLorrevex")]
    public class KNmLorrevex : IKNmLorrevex , IAppServer , IDisposable  
    {
        /// <summary>
        /// Text appended to the exception type name on timeouts and, in several methods, on lost
        /// connections. AS_DataRequest joins the two with no separator, while the methods from
        /// BuscarFechaServidor on put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, so any call made before then fails on it. It is cast to
        /// IClientChannel for Abort, Close and State.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can log in again with the same
        /// data on a fresh channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the replayed login. g_Txterror supplies the text of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        /// <summary>
        /// Creates no channel, so Set_Appserver must be called with a host and port before any
        /// other method.
        /// </summary>
        public KNmLorrevex()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and logs in again, since the contract
        /// requires sessions and a new channel starts a new one. Only a return of 1 throws here.
        /// ProgramLogin returns 0 when its own call loses the connection or times out, so that
        /// failure passes silently and the caller's retried call meets it instead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The new channel is built before the old one is dropped, so if building it throws,
            // com keeps the previous channel while g_host and g_port already hold the new values.
            ServiceWrapper <IAppServerService> wrapper = new ServiceWrapper<IAppServerService>(host,port);
            
            // Abort rather than Close, because the old channel may be faulted, and Close on a
            // faulted WCF channel throws.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = wrapper.Channel;
        }



        /// <summary>
        /// Applies a delta and, on a lost connection, retries once after reconnecting. If the retry
        /// fails too, that exception leaves the method as it is and is not turned into a
        /// COMException. A timeout only reconnects and is reported with Message, because the server
        /// may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rVarTemp;
            try
            {
                rVarTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the caller
                // as a null variant instead of an empty one.
                if (rVarTemp == null)
                {
                    rVarTemp = DBNull.Value;
                }
                return rVarTemp;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one. Otherwise a fault sent by the server would be taken for a
                // lost connection and the update would be sent again.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                rVarTemp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rVarTemp == null)
                {
                    rVarTemp = DBNull.Value;
                }
                return rVarTemp;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM callers may pass null or DBNull for missing arguments, and both become an empty
            // string before reaching the contract.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            //Convierte Datos
            object[] arrParams;
            // The contract takes Params as an object array, so a single value is wrapped. DBNull
            // becomes {""} by way of the line above, a scalar 7 becomes {7}, and an array is sent
            // unchanged.
            if (Params is Object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object rVarTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Whatever the server writes back into arrParams is discarded, and the caller's
                // Params comes back as an empty string after every successful call.
                Params = "";

                return rVarTemp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object rVarTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return rVarTemp;
            }
            catch (TimeoutException)
            {
                // Only this method treats a timeout like a lost connection: it reconnects and
                // requests the records again. An exception from that second request leaves the
                // method unwrapped.
                InicializaServer();
                object rVarTemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";

                return rVarTemp;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Convierte Datos
            object[] odatos;

            // This cast sits outside the try block, so Data that is neither DBNull nor an object
            // array raises InvalidCastException without COMException wrapping. DBNull becomes
            // {""}.
            if (!(Data is DBNull))
                odatos = (object[])Data;
            else
            {
                odatos = new object[1];
                odatos[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, odatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, odatos);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the channel that timed out stays
                // in com for the next call.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
			catch (CommunicationException)
			{
				// This follows the same pattern as AS_DataRequest: one retry after reconnecting on
				// a lost connection, and a report only on a timeout. AS_GetParams and
				// AS_RowRequest follow it too, passing OwnerData by reference again on the retry.
				InicializaServer();
				return this.com.AS_GetProviderNames();
			}
			catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
			catch (CommunicationException)
			{
				InicializaServer();
				return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // AS_Execute never retries. A lost connection is reported with the channel's own
                // message and no reconnect, so com keeps the broken channel until Set_Appserver or
                // another method's reconnect replaces it.
                throw new COMException(ex.Message);
            }
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The data is stored before the cast and the call, so even a failed login leaves
                // its data for InicializaServer. An input that is not an object array fails the
                // cast and reaches the caller as a COMException from the last handler.
                this.g_data_in = p_data_in;

                //Asignando datos de Entrada
                object[] arrParamINLorrevex = (object[])p_data_in;

                //Asignando datos de Salida

                object[] arrParamOUT;

                int iRetorno = this.com.ProgramLogin(arrParamINLorrevex, out arrParamOUT, out p_txtError);
                

                p_data_out = arrParamOUT;

                return iRetorno;                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection or timeout during login is not thrown. The method returns 0,
                // sets p_data_out to the boxed integer 0 instead of an array, and puts the
                // exception message in p_txtError. Callers that test only for 1, as
                // InicializaServer does, carry on.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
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

        public int Generic(object pDataIN,out object pDataOUT)
        {
            //Convierte Datos
            Object[] odatos;

            // DBNull means no input and becomes the one-element array {""}. Any other value must
            // already be an object array, and because this cast sits outside the try block, a
            // wrong type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                odatos = new Object[1];
                odatos[0] = "";
            }
            else
                odatos = (Object[])pDataIN;

            try
            {
                object[] arrDataOUT;

                int iRetorno = this.com.Generic(odatos, out arrDataOUT);

                pDataOUT = arrDataOUT;

                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects or retries. A lost connection and a timeout both reach
                // the caller as the type name immediately followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here the type name and message are joined with two spaces. Neither this
                // method nor the next four reconnects, so after a lost connection com keeps the
                // failed channel until another call rebuilds it.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);        
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
           
        }  

        public  void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                //Convierte Datos
                Object[] odatos;

                // Unlike AS_DataRequest and Generic, this cast is inside the try block, so a wrong
                // type, DBNull included, reaches the caller as a COMException from the last
                // handler.
                odatos = (Object[])pArrPrograma;

                Object[] arrDataOUT;

                this.com.BuscarPathProgramaArreglo(odatos, pStParams, pStTipUsua, pStCodUsua, out arrDataOUT);

                pDataOUT = arrDataOUT;
      
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                //Convierte Datos
                Object[] odatos;

                // The same cast rule as BuscarPathProgramaArreglo applies, and the server's
                // integer result is returned unchanged.
                odatos = (Object[])pDataIN;

                return this.com.GenerarRMT(odatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                //Convierte Datos
                Object[] odatos;

                odatos = (Object[])pDataIN;

                this.com.AsignaEmpresa(odatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retried once after reconnecting on a lost connection. The cast is repeated inside that
        /// handler because the variables in the try block are not visible there. A timeout only
        /// reconnects and is reported with Message, because the server may already have run the
        /// statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                //Convierte Datos
                Object[] odatos;
                Object[] arrDataOUT;
                int iRetorno;

                // The cast is inside the try block, so a wrong input type becomes a COMException
                // through the last handler and is not retried.
                odatos = (Object[])pDataIN;

                iRetorno = this.com.EjecutarSQL(odatos, out arrDataOUT, out pStError);

                pDataOUT = arrDataOUT;

                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                Object[] odatos;
                Object[] arrDataOUT;
                int iRetorno;

                odatos = (Object[])pDataIN;

                iRetorno = this.com.EjecutarSQL(odatos, out arrDataOUT, out pStError);

                pDataOUT = arrDataOUT;

                return iRetorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel if one was ever created. A faulted channel is aborted because Close
        /// on it would throw CommunicationObjectFaultedException, while any other state gets an
        /// orderly Close that ends the session.
        /// </summary>
        public void Dispose()
        {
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
    }
}
