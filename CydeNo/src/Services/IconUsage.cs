/*
 * Two icon contexts, where Map is zero and the default.
 */
namespace CydeNo.Services
{
    internal enum IconUsage { Map, List }
}
