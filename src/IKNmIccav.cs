using System;
using System.Runtime.InteropServices;

namespace KNmIccavBD
{
    /// <summary>
    /// COM interface for the non-Midas operations; the GUID and member order make up the COM
    /// contract and must stay the same for clients already built against it.
    /// </summary>
    [ComVisible(true)]
    [
        Guid("F9AF6B8E-CEDE-4C05-8623-02D98D0AC9C0"),
    ]
    
    
    public interface IKNmIccav
    {
        //Setear el Appserver al que se conectara.
        void Set_Appserver(string valueA,string valueB);
        //Login del programa.
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Accepts DBNull for an empty request; otherwise it expects an object[].
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        //MONITOR OFICINA
        //Getfecha servidor
        System.DateTime BuscarFechaServidor();
        //ActualizarSalidasDefecto
        void ActualizarSalidas(string pStCodProg);
        //BucarPathPrograma
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        //Generar RMT
        int GenerarRMT(Object pDataIN);
        //AsignaEmpresa
        void AsignaEmpresa(object pDataIN);
        //EjecutarSQL
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    } 
}
