/*
 * Abstracts looking up the external storage path, returned as a string.
 */
namespace JalviVo.Services.Interfaces
{
  public interface IAppPathService
    {
        string GetExternalStoragePath();
    }
}
