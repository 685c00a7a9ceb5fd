/*
 * A WPF window that runs a data-collection scanner for one configuration, two wires and a list of
 * KA2 entries. InitScanner must be called before the window is used: it builds the Scanner, routes
 * its log events to a ScannerLogger, and routes its state and info events to the embedded sControl
 * view. It also hands that view the start and stop handlers, so the view drives the engine through
 * this window. Closing the window stops the scanner and detaches all three event subscriptions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RubiconScannerCtrl;
using RubiconSrv.Data;

namespace RubiconCfg
{
	/// <summary>
	/// Логика взаимодействия для AddressWireScannerWindow.xaml
	/// </summary>
	public partial class AddressWireScannerWindow : Window
	{
		public RubiconConfig rubiconConfig;
		Scanner scannerEngine;
		ScannerLogger scannerLogger;
        /// <summary>
        /// Taken from the configuration's Rubicon in InitScanner and passed to every Start call.
        /// </summary>
        Scanner.ScannerDoBaseCommandDelegate doBaseCommand;

		public AddressWireScannerWindow()
		{
			InitializeComponent();
		}

		void StartHandler(int RequestInterval, int RepeatCount, int RepeatInterval, IEnumerable<ScannerTask> Tasks)
		{
			// Depends on InitScanner having run; before that scannerEngine is null and this call
			// throws.
			scannerEngine.Start(RequestInterval, RepeatCount, RepeatInterval, doBaseCommand, Tasks);
		}

		void StopHandler()
		{
			scannerEngine.Stop();
		}

		void ScannerStateHandler(bool started)
		{
			sControl.ScannerStateHandler(started);
		}

		void ScannerInfoHandler(string info)
		{
			sControl.ScannerInfoHandler(info);
		}

		public void InitScanner(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s)
		{
			this.rubiconConfig = rubiconConfig;
			doBaseCommand = rubiconConfig.Rubicon.DoBaseCommand;
			Title = "Сбор данных с " + rubiconConfig.Name + " (" + rubiconConfig.SDCardPath + ")";
			scannerEngine = new Scanner(rubiconConfig, wire1, wire2, ka2s);
			scannerLogger = new ScannerLogger();
			scannerEngine.ScannerLogEvent += scannerLogger.NewEvent;

			sControl.InitScannerView(rubiconConfig, wire1, wire2, ka2s, StartHandler, StopHandler, scannerLogger);

			// Subscribed only after the view is initialized, so state and info updates reach a
			// configured control.
			scannerEngine.ScannerStateEvent += ScannerStateHandler;
			scannerEngine.ScannerInfoEvent += ScannerInfoHandler;
		}

		/// <summary>
		/// Once closed, the engine no longer references this window or the logger through these
		/// events.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			StopHandler();
			scannerEngine.ScannerLogEvent -= scannerLogger.NewEvent;
			scannerEngine.ScannerStateEvent -= ScannerStateHandler;
			scannerEngine.ScannerInfoEvent -= ScannerInfoHandler;
 		}

		private void sControl_Loaded(object sender, RoutedEventArgs e)
		{
			
		}
	}
}
