/*
 * Two access levels: Everyone (0) and Creator (1).
 */
namespace EvvoLor.DataModel
{
    internal enum MelsanorAccess
    {
        Everyone = 0,
        Creator,
    }
}
