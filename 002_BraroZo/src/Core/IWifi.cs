using System.Collections.Generic;
using System.Threading.Tasks;

// Wi-Fi сети для DependencyService.Get<IWifi>()
[assembly: Xamarin.Forms.Dependency(typeof(BraroZo.Core.Wifi))]

namespace BraroZo.Core
{
    /// <summary>
    /// Список Wi-Fi сетей рядом с устройством (SSID).
    /// </summary>
    public interface IWifi
    {
        Task<IEnumerable<string>> GetAvailableNetworksAsync();
    }
}
