using System.ServiceModel.Web;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using CydeNo.Services;
using System.Device.Location;
using Microsoft.Phone.Maps.Controls;
using CydeNo.Services.Places;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIComponents
{
    /// <summary>
    /// Represent a rating control. 
    /// </summary>
    public class Rating : OneWorld.Rating {
    }
}
