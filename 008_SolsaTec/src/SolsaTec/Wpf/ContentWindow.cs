using System.Windows;

namespace SolsaTec.Wpf;

/// <summary>
/// A plain window that hosts another view as its Content; its title, when not set, is taken from
/// the hosted view's type in logs (WindowExtensions.GetFriendlyWindowName).
/// </summary>
public class ContentWindow : Window
{
  public ContentWindow()
  {
  }

  public ContentWindow(object content)
  {
    Content = content;
  }
}
