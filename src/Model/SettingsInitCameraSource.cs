/*
 * A messenger message that carries a PhotoCamera to whoever receives it.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Devices;

namespace Timelapse2.Model
{
	public class SettingsInitCameraSource : MessageBase
	{
		public PhotoCamera Camera { get; set; } 
	}
}
