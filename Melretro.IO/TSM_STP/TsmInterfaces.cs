/*
 * Contracts for TSM operations: execute, finish, and optionally fetch bytes.
 */
namespace Melretro.IO.TSM_STP
{
    public interface ITivoliOperation
    {
        void ExecuteOperation();
        void Finish();
    }
    public interface ITivoliGetOperation : ITivoliOperation
    {
        byte[] GetStream();
    }
}
