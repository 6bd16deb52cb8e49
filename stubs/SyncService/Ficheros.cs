// Stand-in for the sync web service: files and application updates.
using static ZensaLor.Classes.ConstantesCS;

namespace SyncService
{
    public partial class Servicio
    {
        private object _OperacionFicheros(string operacion, Llamada ll)
        {
            return Res(CS_ERR_GET_FUNC_ERROR);
        }

        private object _FuncionActualizaciones(string nombre, Llamada ll)
        {
            return Res(CS_ERR_GET_FUNC_ERROR);
        }
    }
}
