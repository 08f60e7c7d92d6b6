/*
 * A view model whose click command passes its parameter to a handler only while
 * Utilities.Support.OurRfExplorer is set. The parameter is tested against three delegate shapes in
 * turn, and the first match runs with null event arguments.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using RFCoordinator.ViewModels;
using RFCoordinator.Views;
using System;
using System.Windows.Input;
using Avalonia.Controls;
using RFCoordinator;
using MsBox.Avalonia.Models;

namespace RFCoordinator.ViewModels
{
	public class ControlViewModel : ViewModelBase
	{
		private void OnClickWrapper(object param)
		{
            // While Utilities.Support.OurRfExplorer is null, no handler runs and a Not Connected box appears
            // instead.
            if (Utilities.Support.OurRfExplorer == null)
            {
				var box = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("Error", "Not Connected");
				// The box is shown without being awaited, so the method returns while it is still
				// open.
				box.ShowWindowAsync();
				return;
            }
         
			// A parameter that matches none of the three delegate types falls through, and nothing
			// happens.
			Action msgHandler = param as Action;
			if (msgHandler != null)
			{
				
				msgHandler();
				return;
			}
			Action<Avalonia.Input.PointerPressedEventArgs> msgHandler2 = param as Action<Avalonia.Input.PointerPressedEventArgs>;
			if (msgHandler2 != null)
			{
				// No real pointer event exists here, so handlers written for PointerPressed
				// receive null.
				msgHandler2.Invoke(null);
				return;
			}
			Action<object, Avalonia.Input.PointerPressedEventArgs> msgHandler3 = param as Action<object, Avalonia.Input.PointerPressedEventArgs>;
			if (msgHandler3 != null)
			{
				// This view model is passed as the sender.
				msgHandler3.Invoke(this,null);
				return;
			}
		}

		/// <summary>
		/// The getter builds a new RelayCommand on every read.
		/// </summary>
		public ICommand ClickCommand { get => new RelayCommand<Object>((param) => OnClickWrapper(param));  }
	}
}
