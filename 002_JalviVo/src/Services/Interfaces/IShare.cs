/*
 * Shares a file along with a title and a message, asynchronously.
 */
using System.Threading.Tasks;

namespace JalviVo.Services.Interfaces
{
    public interface IShare
    {
        Task Show(string title, string message, string filePath);
    }
}
