/*
 * Finds WPS Office editing windows by walking chains of Win32 window class names downward from
 * top-level root windows. It uses the windows it finds to tell whether Word, Excel or PowerPoint
 * views are visible, which process owns them and which COM Application object backs them.
 * FirstOrDefaultChild does all the walking: callers build a path made of the root's own class name
 * repeated twice, followed by an app-specific chain. GetActiveAppInfo binds each matched child to
 * a COM window, takes its Application, and collects the root handles that share that Application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SolsaTec.Badge.Common;
using SolsaTec.Badge.Common.Win32Interops;
using SolsaTec.Badge.Plugins.WpsOffice.Models;
namespace SolsaTec.Badge.Plugins.WpsOffice;

public static class WpsHelper {
  private const string KClassNameUiEngine = "_WwG";
  private const string KClassNameMdiClass = "mdiClass";
  private const string KClassNameExcel7 = "EXCEL7";

  /// <summary>
  /// Windows窗体类名
  /// </summary>
  private static readonly HashSet<string> KWpsAppClassNames =
    new() {
      "KsoDockPane",
      "KxfControlHost",
      "TBenchForm_RibbonXControlHost",
      "TBenchForm_HideBenchWindow"
    };

  /// <summary>
  /// Word应用程序窗口类名 (从根到子窗口)
  /// </summary>
  private static readonly IReadOnlyList<string> KWordAppClassChain = new[] {
    "KsoDockPane", KClassNameMdiClass, "_WwB", KClassNameUiEngine
  };

  /// <summary>
  /// Excel应用程序窗口类名 (从根到子窗口)
  /// </summary>
  private static readonly IReadOnlyList<string> KExcelAppClassChain = new[] {
    "KxfControlHost", "EXLWorkbookWindow", KClassNameExcel7
  };

  /// <summary>
  /// PowerPoint应用程序窗口类名 (从根到子窗口)
  /// </summary>
  private static readonly IReadOnlyList<string> KPowerPointAppClassChain1 = new[] {
    "_PP20EverybodyNotesEditView", "_WwG", KClassNameMdiClass
  };

  /// <summary>
  /// PowerPoint应用程序窗口类名 (从根到子窗口)
  /// </summary>
  private static readonly IReadOnlyList<string> KPowerPointAppClassChain2 = new[] {
    "TBenchForm_RibbonXControlHost", "_WwG", KClassNameMdiClass
  };

  /// <summary>
  /// PowerPoint应用程序窗口类名 (从根到子窗口)
  /// </summary>
  private static readonly IReadOnlyList<string> KPowerPointAppClassChain3 = new[] {
    "OpusApp", "_WwG", KClassNameMdiClass
  };

  /// <summary>
  /// GetActivePowerPointAppInfo tries these chains in this order, and the first chain that yields
  /// an Application wins.
  /// </summary>
  private static readonly IReadOnlyList<string>[] KAllPowerPointAppClassChain = new[] {
    KPowerPointAppClassChain1, KPowerPointAppClassChain2, KPowerPointAppClassChain3
  };
  /// <summary>
  /// Only the final class name of a chain matters here, so "mdiClass" maps to PowerPoint even
  /// though the Word chain also contains it in the middle. Any other name falls through to Unknow.
  /// </summary>
  public static AppType GetTypeFromName(string name) {
    return name switch {
      KClassNameUiEngine => AppType.Word,
      KClassNameExcel7   => AppType.Excel,
      KClassNameMdiClass => AppType.PowerPoint,
      _                  => AppType.Unknow
    };
  }

  /// <summary>
  /// Turns edge coordinates into a position and a size: for example, Left 100 and Right 400 give X
  /// 100 and Width 300. A zero handle returns Rect.Empty without calling the native API.
  /// </summary>
  public static Rect GetRect(IntPtr hWnd) {
    if (hWnd == IntPtr.Zero)
      return Rect.Empty;

    NativeMethods.GetWindowRect(hWnd, out var rect);
    return new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
  }

  /// <summary>
  /// 判断窗口句柄是否是个WPS应用程序的根窗口
  /// </summary>
  /// <param name="hWnd"></param>
  /// <returns></returns>
  public static bool IsWpsRootWindow(IntPtr hWnd) {
    var className = WindowInterop.GetWindowClassName(hWnd);
    // A root qualifies only if its class is a WPS root class, it is its own root owner, and it has
    // a child and then a grandchild of that same class.
    if (KWpsAppClassNames.Contains(className))
      return NativeMethods.GetAncestor(hWnd, NativeMethods.AncestorFlags.RootOwner) == hWnd
        && FirstOrDefaultChild(hWnd, Enumerable.Repeat(className, 2)) != IntPtr.Zero;

    return false;
  }
  
  /// <summary>
  /// For each class name, takes the first child of the current window with that class that the
  /// predicate accepts, then descends into it. Returns zero as soon as any level has no match. An
  /// empty path returns the parent itself.
  /// </summary>
  public static IntPtr FirstOrDefaultChild(
    IntPtr parent,
    IEnumerable<string> path,
    Func<IntPtr, bool> predicate = null) {
    predicate = predicate ?? (_ => true);
    var p = parent;
    foreach (var name in path) {
      var t = NativeMethods.FindWindowEx(p, IntPtr.Zero, name, null);
      if (t == IntPtr.Zero)
        return IntPtr.Zero;

      // Skips forward through siblings of the same class by passing the previous match as
      // FindWindowEx's start point. There is no backtracking: if a deeper level later fails, other
      // accepted siblings at this level are not tried.
      while (!predicate.Invoke(t)) {
        t = NativeMethods.FindWindowEx(p, t, name, null);
        if (t == IntPtr.Zero)
          return IntPtr.Zero;
      }
      p = t;
    }

    return p;
  }

  public static bool IsAnyWpsAppActive(IntPtr hWnd, AppType type = AppType.Unknow) {
    var rootHandle = NativeMethods.GetAncestor(hWnd, NativeMethods.AncestorFlags.RootOwner);
    // Returns false when the window state cannot be read or the root window is minimized.
    if (WindowInterop.TryGetWindowState(rootHandle, out var state) == false
      || state == WindowState.Minimized)
      return false;

    // The doubled root class prefix matches the layout that IsWpsRootWindow checks.
    var root = Enumerable.Repeat(WindowInterop.GetWindowClassName(rootHandle), 2);
    var list = new List<IEnumerable<string>>();
    // Unknow adds every chain, five in all: one for Word, one for Excel and three for PowerPoint.
    if (type == AppType.Word || type == AppType.Unknow)
      list.Add(root.Concat(KWordAppClassChain));

    if (type == AppType.Excel || type == AppType.Unknow)
      list.Add(root.Concat(KExcelAppClassChain));

    if (type == AppType.PowerPoint || type == AppType.Unknow) {
      list.Add(root.Concat(KPowerPointAppClassChain1));
      list.Add(root.Concat(KPowerPointAppClassChain2));
      list.Add(root.Concat(KPowerPointAppClassChain3));
    }

    // IsWindowVisible is the predicate, so every window along the chain must be visible to count.
    return list.Any(x => FirstOrDefaultChild(rootHandle, x, NativeMethods.IsWindowVisible) != IntPtr.Zero);
  }

  /// <summary>
  /// 获取第一个打开并且正处于激活状态的Word应用程序(如果存在) 
  /// </summary>
  /// <returns></returns>
  public static WpsAppInfo<Microsoft.Office.Interop.Word.Application> GetActiveWordAppInfo() {
    return GetActiveAppInfo<Microsoft.Office.Interop.Word.Window, Microsoft.Office.Interop.Word.Application>(
      KWordAppClassChain, x => x?.Application);
  }

  /// <summary>
  /// 获取第一个打开并且正处于激活状态的Excel应用程序(如果存在) 
  /// </summary>
  /// <returns></returns>
  public static WpsAppInfo<Microsoft.Office.Interop.Excel.Application> GetActiveExcelAppInfo() {
    return GetActiveAppInfo<Microsoft.Office.Interop.Excel.Window, Microsoft.Office.Interop.Excel.Application>(
      KExcelAppClassChain, x => x?.Application);
  }

  /// <summary>
  /// 获取第一个打开并且正处于激活状态的PowerPoint应用程序(如果存在) 
  /// </summary>
  /// <returns></returns>
  public static WpsAppInfo<Microsoft.Office.Interop.PowerPoint.Application> GetActivePowerPointAppInfo() {
    foreach (var x in KAllPowerPointAppClassChain) {
      var info =
        GetActiveAppInfo<Microsoft.Office.Interop.PowerPoint.DocumentWindow, Microsoft.Office.Interop.PowerPoint.Application>(x, it => it?.Application);
      if (info != null)
        return info;
    }
    return null;
  }

  public static Process GetWpsProcessByHandle(IntPtr hWnd, string officeClassName) {
    var root = NativeMethods.GetAncestor(hWnd, NativeMethods.AncestorFlags.RootOwner);
    var rootType = WindowInterop.GetWindowClassName(root);
    // Looks for the Office class directly below the doubled root class, not through the longer app
    // chains.
    var t = FirstOrDefaultChild(root, new[] { rootType, rootType, officeClassName });
    if (t == IntPtr.Zero)
      return null;

    _ = NativeMethods.GetWindowThreadProcessId(t, out var processId);
    // Process.GetProcessById throws if no running process has that id.
    return Process.GetProcessById((int)processId);
  }

  private static WpsAppInfo<TApp> GetActiveAppInfo<TWin, TApp>(IReadOnlyList<string> path,
    Func<TWin, TApp> bind)
    where TWin : class
    where TApp : class {
    // Takes only top-level windows whose class is a WPS root class, and pairs each with its class
    // name.
    var andWindowInfo = WindowInterop.EnumerateTopWindows(it => KWpsAppClassNames.Contains(WindowInterop.GetWindowClassName(it)))
      .Select(it => ValueTuple.Create(it, WindowInterop.GetWindowClassName(it)));
    var info = new WpsAppInfo<TApp>();
    foreach (var (hRootHandle, className) in andWindowInfo) {
      var t = FirstOrDefaultChild(hRootHandle, Enumerable.Repeat(className, 2).Concat(path));
      if (t != IntPtr.Zero) {
        var win = WindowInterop.GetOfficeWindow<TWin>(t);
        // If a matching child has no COM window, the whole lookup returns null, even when other
        // roots remain.
        if (win == null)
          return null;

        try {
          var app = bind.Invoke(win);
          if (app != null) {
            // 空值表示首次赋值，使用首个非空值副本
            if (info.Application == null || Equals(app, info.Application)) {
              info.Application = app;
              info.Handles.Add(hRootHandle);
            }
          }
        } finally {
          // The COM window is released whether or not bind throws, while the bound Application is
          // kept in info.
          ComInterop.SafeReleaseComObject(win);
        }
      }
    }

    // Null means no root produced an Application.
    if (info.Application == null)
      return null;

    return info;
  }

  /// <summary>
  /// 过滤出具有有效标题的文档对象实例，并将其转化为集合；集合内对象生命周期管理由该方法维护。 
  /// </summary>
  /// <param name="comDocuments"></param>
  /// <param name="getFullName">获取文档路径属性实现</param>
  /// <typeparam name="T"></typeparam>
  /// <returns></returns>
  public static List<T> GetValidDocuments<T>(IEnumerable comDocuments, Func<T, string> getFullName) {
    var result = new List<T>();
    if (comDocuments == null)
      return result;

    try {
      // Documents whose getFullName throws or returns an empty string are dropped. ToList forces
      // the whole enumeration before the finally block releases the collection.
      result = comDocuments.OfType<T>().Where(it => {
        try {
          return !string.IsNullOrEmpty(getFullName(it));
        } catch {
          return false;
        }
      }).ToList();
    } finally {
      ComInterop.FinalReleaseComObject(comDocuments);
    }

    return result;
  }
}
