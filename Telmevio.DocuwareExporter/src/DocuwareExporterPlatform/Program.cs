/*
 * Console entry point that parses the command-line options, sets up log4net, checks the product
 * license, registers the Vintasoft imaging licenses and then runs each configuration file through
 * ConfigurationProcessor. The order matters: a help request returns before logging is configured,
 * and every license check and the migration step can end the run before any configuration file is
 * processed. Each configuration file gets its own ExecutionOptions built from the same
 * command-line values. A failure in one file is logged and the loop moves on to the next, while
 * failures outside that loop set exit code 2.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using log4net;
using log4net.Config;

using System.Linq;
using System.Resources;
using System.Collections.Generic;
using Telmevio.Common;
using Telmevio.DocuwareExporter;
using System.Globalization;

namespace Telmevio.DocuwareExporterPlatform
{
    class Program
    {
        /// <summary>
        /// Both loggers are looked up by name, so where their output goes depends on the log4net
        /// configuration loaded later in Main.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger("MainLogger");
        public static readonly ILog LogConsole = LogManager.GetLogger("OnlyConsoleOutput");

        /// <summary>
        /// Static so that other classes in the assembly can read it. It is assigned in Main before
        /// any configuration file is processed.
        /// </summary>
        internal static DocxporterLicense License;

        static void Main(string[] args)
        {
			var parser = new CommandLineParser();

            parser.throwInvalidOptionsException = false;
            parser.AddHelpOption();
            var configOption = parser.AddStringParameter("-config", "The config file", false);
            configOption.AddAlias("-c");
            var queryOption = parser.AddStringParameter("-q", "Query String FIELD1=Value1#FIELD2=Value2 (optional)", false);
			var updateDataOption = parser.AddStringParameter("-u", "Update Date String FIELD1=Value1#FIELD2=Value2 (optional)", false);
			var fileCabinetOption = parser.AddStringParameter("-fc", "File Cabinet Guid (optional)", false);
            var searchDialogOption = parser.AddStringParameter("-sd", "Search Dialog Guid (optional)", false);
            var registerOption = parser.AddStringParameter("--register", "Register license key", false);
            
            var keepOpenOption = parser.AddBoolSwitch("-keepOpen", "Add this parameter to keep the console windows open after the application ended.");

            // Get all command line arguments
            parser.Parse(Environment.GetCommandLineArgs());

            // Show help if explicitly requested
            if (parser.matchedOptions().Contains("-h") ||
                parser.matchedOptions().Contains("-help") ||
                parser.matchedOptions().Contains("-?") ||
                parser.matchedOptions().Contains("/h") ||
                parser.matchedOptions().Contains("/?") ||
                parser.matchedOptions().Contains("/help"))
            {
                // The help path leaves Main before logging, licensing or any export runs.
                KeepOpen(true);
                return;
            }

			// Configure() without arguments reads the log4net section of the application config
			// file. Log calls made before this point have no configured appenders.
			log4net.Config.XmlConfigurator.Configure();

			Logo();

			Log.Info("DocuWare docXporter");
            Log.InfoFormat("Version: {0}", Assembly.GetExecutingAssembly().GetName().Version);

            License = new DocxporterLicense();

            // Registering is a run of its own: after activation it logs the licensee and returns
            // without exporting anything.
            if (registerOption.isMatched && !string.IsNullOrEmpty(registerOption.Value))
            {
                Log.Info("Activate license from command line.");
                License.Activate(registerOption.Value);
                Log.Info("Licensed to: " + License.Name);
                return;
            }

			// Without a key in the settings, License keeps whatever state its constructor gave it,
			// and the IsValid check below decides what happens.
			if (!String.IsNullOrWhiteSpace(DocuwareExporter.Properties.Settings.Default.LicenseKey))
            {
                Log.Debug("Activate license from application config file.");
                License.Activate(DocuwareExporter.Properties.Settings.Default.LicenseKey);
            }

            Log.Debug($"IsTrial = {License.IsTrial}");
            if (!License.IsValid)
            {
                // This return leaves Environment.ExitCode at its default of 0 and skips KeepOpen.
                Log.Error("Invalid product license: " + License.StatusText);
                return;
            }
            Log.Info(License.StatusText ?? "");

            if (License.IsVolumeLicense)
            {
                if (License.RemainingDocuments > 0)
                {
                    Log.Warn($"Documents left for processing: {License.RemainingDocuments}");
                }
                else
                {
                    // This throw sits outside the try block below, so nothing in Main catches it.
                    throw new Exception("You have 0 documents remaining to export during your evaluation period.");
                }
            }

			var testCustomers = new List<string>();
            testCustomers.Add("DocuWare Internal Use Only");
			var licensedOrganisation = License.Name;
			// The licensed organisation name is handed to every run as LicensedOrganisation. It is
			// blanked for a trial license or for a name on the test list.
			if (testCustomers.Any(s => s == licensedOrganisation) || License.IsTrial)
            {
				licensedOrganisation = string.Empty;
            }

            // Apply Vintasoft License
            ApplyVintasoftLicense();

            // These culture names are logged at debug level only, for diagnosing locale-dependent
            // behaviour.
            Log.Debug("Current culture:      " + CultureInfo.CurrentCulture.Name);
            Log.Debug("Current UI culture:   " + CultureInfo.CurrentUICulture.Name);
            Log.Debug("Installed OS culture: " + CultureInfo.InstalledUICulture.Name);

            try 
			{
                var configFiles = new List<string>();

                // Migrate configuration
                if (ConfigurationProcessor.MigrateConfiguration())
                {
                    // When migration reports success, the run ends here with exit code 0 and no
                    // configuration file is processed.
                    Log.Info("Configuration migrated successfully.");
                    Environment.ExitCode = 0;
                    return;
                }

                // Get configuration files from command line or app.config
                if (configOption.isMatched)
                {
                    // The -config option gives exactly one file. Without it, the full list comes
                    // from ConfigurationProcessor.GetConfigurationFiles.
                    configFiles.Add(Convert.ToString(configOption.Value));
                }
                else
                {
                    configFiles.AddRange(ConfigurationProcessor.GetConfigurationFiles());
                }

                // Process each configuration file
                foreach (string configurationFile in configFiles)
                {
                    Log.Info("Processing configuration file: " + configurationFile);
                    try 
                    {
                        // Options that were not given on the command line are passed as null.
                        var options = new ExecutionOptions()
                        {
                            LicensedOrganisation = licensedOrganisation,
                            Query = queryOption.isMatched ? Convert.ToString(queryOption.Value) : null,
                            FileCabinet = fileCabinetOption.isMatched ? Convert.ToString(fileCabinetOption.Value) : null,
                            SearchDialog = searchDialogOption.isMatched ? Convert.ToString(searchDialogOption.Value) : null,
                            UpdateData = updateDataOption.isMatched ? Convert.ToString(updateDataOption.Value) : null
                        };

                        var processor = new ConfigurationProcessor(configurationFile, false);
                        processor.ProcessConfiguration(options);
                    }
                    catch (Exception exc) 
                    {
                        // Catching here keeps the loop going. The exit code set after the loop is
                        // still 0 even when some files failed.
                        Log.Error("A general error occurred in current configuration: " + exc.Message);
                        Log.Error(exc.StackTrace);
                    }
                }

                Environment.ExitCode = 0;
            }
            catch (Exception exc)
            {
                // Exit code 2 marks a failure outside the per-file processing, such as during
                // migration or while listing the configuration files.
                Environment.ExitCode = 2;
                Log.Error("A general error occurred: " + exc.Message);
                Log.Error(exc.StackTrace);
            }
            // This is reached after both the success path and the caught-failure path, but not
            // after the early returns above. The window stays open with -keepOpen or when a
            // debugger is attached.
            KeepOpen(keepOpenOption.isMatched || Debugger.IsAttached);
        }

        // ****************************************************
        private static void ApplyVintasoftLicense()
        {
            // Vintasoft Imaging License
            if (string.IsNullOrWhiteSpace(Vintasoft.Imaging.ImagingGlobalSettings.ServerName))
            {
                // An empty ServerName selects this set of registrations. Any non-empty value
                // selects the set in the else branch instead.
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterImaging("Jane Developer", "jane.developer@mail.example", "<IMAGING_REGISTRATION_CODE>");
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterPdfReader("<PDF_READER_REGISTRATION_CODE>");
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterPdfWriter("<PDF_WRITER_REGISTRATION_CODE>");
            }

            // TelmeVio Imaging Server License
            else 
            {
                // Used when ServerName is set. It registers the same three components as the
                // branch above, with different credentials.
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterImaging("Example Imaging Ltd", "imaging.example", "<SERVER_IMAGING_REGISTRATION_CODE>");
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterPdfReader("<SERVER_PDF_READER_REGISTRATION_CODE>");
                Vintasoft.Imaging.ImagingGlobalSettings.RegisterPdfWriter("<SERVER_PDF_WRITER_REGISTRATION_CODE>");
            }
        }

        private static void Logo()
        {
            // The banner is written straight to Console and does not go through log4net, so it
            // never appears in the log files.
            Console.WriteLine();
            Console.WriteLine("       __          _  __                  __           ");
            Console.WriteLine("  ____/ /___  ____| |/ /____  ____  _____/ /____  _____");
            Console.WriteLine(" / __  / __ \\/ ___/   // __ \\/ __ \\/ ___/ __/ _ \\/ ___/");
            Console.WriteLine("/ /_/ / /_/ / /__/   |/ /_/ / /_/ / /  / /_/  __/ /    ");
            Console.WriteLine("\\__,_/\\____/\\___/_/|_/ .___/\\____/_/   \\__/\\___/_/     ");
            Console.WriteLine("                    /_/                                ");
            Console.WriteLine();
        }

        private static void KeepOpen(bool keepOpen)
        {
            // Returning here means the process exits without waiting for input.
            if (keepOpen == false)
            {
                return;
            }
            
            Console.WriteLine();
            Console.WriteLine($"Press any key to exit DocXporter...");
            // This blocks until a key is pressed. Console.ReadKey throws InvalidOperationException
            // when console input is redirected.
            Console.ReadKey();
        }
        
    }
}
