using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;

namespace LorbeTo.Services.CIServices
{
    public interface ILoadingService
    {
        /// <summary>
        /// Returns an IDisposable, so callers can scope it with a using block.
        /// </summary>
        Task<IDisposable> Show();
        void Dispose();
        Task<IDisposable> ShowPro(Page? page);

    }
}
