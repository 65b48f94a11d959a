/*
 * Lists the strategy vendors held by the main window, shows the selected one's details, and
 * deletes or imports vendor DLLs. Initialize must run before any handler, because it creates the
 * MainWindowManipulator that every path uses to read, add, delete and refresh vendors. Deletion
 * takes two steps: the button handler stores the vendor in VendorToDelete and shows a confirmation
 * card, and that card's callback, DeleteVendor, does the removal. Import loads the chosen DLL,
 * creates each IStrategyVendor type found in it, copies the file into the custom vendors directory
 * and registers vendors whose Id is new.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.CustomControls.Cards;
using DordeRo.UX.Helpers;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.Views
{
    public partial class ViewStrategyManager : UserControl
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private MainWindowManipulator windowManipulator;
        /// <summary>
        /// Carries the vendor picked for deletion from the button click to the confirmation
        /// callback, and is reset to null once deletion finishes.
        /// </summary>
        private IStrategyVendor VendorToDelete { get; set; }

        public ViewStrategyManager()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            windowManipulator = new MainWindowManipulator();

            TbxDllPath.Text = Constants.Paths.CustomVendorsDir;
            // Import stays disabled until a file is chosen through the path box.
            BtnImport.IsEnabled = false;
            PopulateVendors();
        }

        #region Populate

        private void PopulateVendors()
        {
            LbVendors.Items.Clear();

            var vendors = windowManipulator.GetStrategyVendors();

            foreach (var v in vendors)
            {
                LbVendors.Items.Add(v);
            }

            // Removing the handler before adding it keeps a single subscription however often the
            // list is repopulated.
            LbVendors.SelectionChanged -= VendorItem_Selected;
            LbVendors.SelectionChanged += VendorItem_Selected;
        }

        private void MenuItemDeleteVendor_OnClick(object sender, RoutedEventArgs e)
        {
            // Deletion is offered only while neither the executor nor the backtester is running;
            // otherwise an information card explains why.
            if (!windowManipulator.GetMainWindow().ExecutorIsRunning &&
                !windowManipulator.GetMainWindow().BacktesterIsRunning)
            {
                // Each delete button's DataContext is its vendor, and removal waits until the user
                // confirms.
                VendorToDelete = ((Button) sender).DataContext as IStrategyVendor;

                var confirmationCard = new CardConfirmation(
                    "Are you sure you want to delete this strategy vendor?",
                    "This will remove strategy vendor code from your computer.",
                    DeleteVendor);

                DialogHost.Show(confirmationCard, "RootDialog");
            }
            else
            {
                var iCard = new CardInformation(
                    "Vendors cannot be deleted while executor or backtester is running.");

                DialogHost.Show(iCard, "RootDialog");
            }
        }

        private void DeleteVendor()
        {
            if (VendorToDelete != null)
            {
                windowManipulator.DeleteVendorById(VendorToDelete.Id);
                // The DLL is deleted only if no remaining vendor points to the same path, compared
                // case-insensitively, because one imported DLL can register several vendor types.
                if (!windowManipulator.GetStrategyVendors().Any(x => x.Id != VendorToDelete.Id &&
                    string.Equals(x.DllPath, VendorToDelete.DllPath, StringComparison.OrdinalIgnoreCase)))
                {
                    File.Delete(VendorToDelete.DllPath);
                }

                // The details panel is cleared only when it is showing the deleted vendor.
                if (PanelInfo.Content is CardVendorInfo)
                {
                    var panelInfoVendor = PanelInfo.Content as CardVendorInfo;
                    if (panelInfoVendor.Vendor.Id == VendorToDelete.Id)
                    {
                        PanelInfo.Content = null;
                    }
                }

                VendorToDelete = null;

                PopulateVendors();
                windowManipulator.RefreshVendors();
            }
        }

        private void VendorItem_Selected(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, for example when PopulateVendors
            // empties the list, and the panel is left unchanged then.
            var selectedVendor = LbVendors.SelectedItem as IStrategyVendor;

            if (selectedVendor != null)
            {
                PanelInfo.Content = null;
                PanelInfo.Content = new CardVendorInfo(selectedVendor);
            }
        }

        #endregion

        #region Vendor Import

        private void TbxDllPath_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var path = Common.OpenFileSelectorDlg(
                "DLL Files (*.dll)|*.dll|All files (*.*)|*.*",
                ".dll",
                TbxDllPath.Text);

            if (!string.IsNullOrEmpty(path))
            {
                TbxDllPath.Text = path;
                // Puts the caret just before the last character, so the end of a long path stays
                // visible.
                TbxDllPath.CaretIndex = path.Length - 1;
                BtnImport.IsEnabled = true;
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(TbxDllPath.Text))
            {
                try
                {
                    var assembly = Common.LoadAssembly(TbxDllPath.Text);
                    // foundTypes holds each type in the assembly that matches IStrategyVendor, and
                    // an empty result ends with the "Could not import vendor" card.
                    var foundTypes = Common.FindTypeInAssembly(assembly, typeof(IStrategyVendor));

                    bool newVendorAdded = false;

                    string src = TbxDllPath.Text;
                    string trg = Path.Combine(Constants.Paths.CustomVendorsDir, Path.GetFileName(src));
                    // A numbered name is chosen only when a file already occupies the target, the
                    // source is not that same file, and no registered vendor of a found type uses
                    // it. For example, if Foo.dll and Foo_1.dll both exist, the copy becomes
                    // Foo_2.dll.
                    if (File.Exists(trg) && !string.Equals(Path.GetFullPath(src), Path.GetFullPath(trg), StringComparison.OrdinalIgnoreCase)
                        && !windowManipulator.GetStrategyVendors().Any(x => string.Equals(x.DllPath, trg, StringComparison.OrdinalIgnoreCase)
                            && foundTypes.Any(t => t.FullName == x.GetType().FullName)))
                    {
                        string name = Path.GetFileNameWithoutExtension(src);
                        string ext = Path.GetExtension(src);
                        for (int n = 1; File.Exists(trg); n++)
                        {
                            trg = Path.Combine(Constants.Paths.CustomVendorsDir, name + "_" + n + ext);
                        }
                    }

                    foreach (var type in foundTypes)
                    {
                        // Each vendor is created and registered through the application's
                        // dispatcher.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            var obj = Activator.CreateInstance(type);
                            var vendor = obj as IStrategyVendor;

                            var currentVendors = windowManipulator.GetStrategyVendors();

                            // A vendor whose Id is already registered is skipped with a card, and
                            // no copy is made for it.
                            if (currentVendors.Any(x => x.Id == vendor.Id) == false)
                            {
                                // The target is chosen once per import, so overwrite lets a second
                                // vendor type from the same file copy again without throwing.

                                File.Copy(src, trg, true);

                                vendor.DllPath = trg;
                                windowManipulator.AddNewVendor(vendor);

                                newVendorAdded = true;
                            }
                            else
                            {
                                var iCard = new CardInformation("This vendor already exists.");
                                DialogHost.Show(iCard, "RootDialog");
                            }
                        });
                    }

                    // The lists are refreshed if at least one vendor was added; otherwise,
                    // including when every type was a duplicate, a failure card follows.
                    if (newVendorAdded)
                    {
                        PopulateVendors();
                        windowManipulator.RefreshVendors();
                    }
                    else
                    {
                        var iCard = new CardInformation("Could not import vendor.");
                        DialogHost.Show(iCard, "RootDialog");
                    }
                }
                catch (Exception exc)
                {
                    var iCard = new CardInformation(exc.Message);
                    DialogHost.Show(iCard, "RootDialog");
                }
            }
            else
            {
                var iCard = new CardInformation("Invalid Vendor DLL file path.");
                DialogHost.Show(iCard, "RootDialog");
            }
        }

        #endregion
    }
}
