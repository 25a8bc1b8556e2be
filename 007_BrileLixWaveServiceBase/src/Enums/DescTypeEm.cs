/*
 * Selects which language's description LoadWaveDesc returns.
 */
namespace BrileLix.WaveServiceBase.Enums
{
    public enum DescTypeEm
    {
        CN = 0,
        EN = 1
    }
}
