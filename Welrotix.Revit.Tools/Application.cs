/*
 * Sets up the add-in when Revit starts. It hooks the document-saved event so that each save tidies
 * that project's numbered copies through MoveBackup. It also adds one ribbon panel holding a
 * single large button, which runs the RemoveRoom command from this same assembly file and takes
 * its icon from an embedded resource.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace Welrotix.Revit.Tools
{
    public class Application : IExternalApplication
    {
        /// <summary>
        /// The assembly must carry an AssemblyCompany attribute, because its value becomes the
        /// ribbon panel title.
        /// </summary>
        static string Company
        {
            get { return ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute))).Company; }
        }

        /// <summary>
        /// This is the full path of this assembly on disk. The button data passes it to Revit so
        /// that Revit can load the command class.
        /// </summary>
        static String Location
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Charge une image depuis une ressource.
        /// </summary>
        /// <param name="resourcePath">Chemin de la ressource (ex: "Resources/image.png").</param>
        /// <returns>BitmapImage.</returns>
        private BitmapImage GetImage(string resourcePath)
        {
            BitmapImage image = new BitmapImage();
            string assemblyName = this.GetType().Assembly.GetName().Name;

            // Utilisation du schéma pack:// pour référencer les ressources embarquées
            string uriFormat = "pack://application:,,,/{0};component/{1}";
            string uriPath = string.Format(uriFormat, assemblyName, resourcePath);

            image.BeginInit();
            try
            {
                // OnLoad decodes the whole image by the time EndInit runs, and IgnoreImageCache
                // skips any cached copy of the same URI.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;

                image.UriSource = new Uri(uriPath);
            }
            finally
            {
                image.EndInit();
            }

            return image;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Revit leaves numbered copies beside a project it saves; they are moved into its Backup folder.
            application.ControlledApplication.DocumentSaved += (sender, e) => new MoveBackup(
                System.IO.Path.GetDirectoryName(e.Document.PathName), System.IO.Path.GetFileNameWithoutExtension(e.Document.PathName)).MoveFiles();
            RibbonPanel panel = application.CreateRibbonPanel(Application.Company);
            // The last argument is the full class name that Revit instantiates from the assembly
            // at Location when the button is clicked, so it must match RemoveRoom's namespace and
            // name. AddItem returns the base ribbon item type, hence the cast.
            PushButton pushButton = (PushButton)panel.AddItem(new PushButtonData("RemoveRoom", Properties.Resources.RemoveRoom, Application.Location, "Welrotix.Revit.Tools.RemoveRoom"));
            pushButton.LargeImage = GetImage("Resources/RemoveRoom.png");
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
