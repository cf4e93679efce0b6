/*
 * String secrets stored by resource name, plus calls to refresh the vault asynchronously and to
 * flush it.
 */
using System.Threading.Tasks;

namespace HERE.Account
{
    public interface IVaultService
    {
        void Add(string resource, string secret);
        void Remove(string resource);
        string Retrieve(string resource);
        Task UpdateVaultAsync();
        void Flush();
    }
}
