/*
 * Declares the COM-visible interface, with a fixed GUID, through which COM clients reach
 * KNmLorrevex. A client sets the server host and port, logs in, and then calls the other
 * operations, whose array-shaped arguments travel as plain object parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmLorrevexBD
{
	[ComVisible(true)]
	[Guid("9314EA50-0419-4A14-A9F9-70C3651AAC4C")]
	public interface IKNmLorrevex
	{
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN,out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
