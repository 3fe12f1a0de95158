/*
 * Stand-in for the Windows Runtime namespaces that the sources import and use nothing of.
 */
namespace Windows.UI.Xaml { }
namespace Windows.UI.Xaml.Automation { }
namespace Windows.UI.Xaml.Automation.Peers { }
namespace Windows.UI.Xaml.Automation.Provider { }
namespace Windows.UI.Xaml.Controls { }
namespace Windows.UI.Xaml.Controls.Primitives { }
namespace Windows.UI.Xaml.Data { }
namespace Windows.UI.Xaml.Documents { }
namespace Windows.UI.Xaml.Input { }
namespace Windows.UI.Xaml.Media { }
namespace Windows.UI.Xaml.Media.Animation { }
namespace Windows.UI.Xaml.Navigation { }
namespace Windows.UI.Popups { }
namespace Windows.Globalization.DateTimeFormatting { }
namespace Windows.System.Threading { }
