/*
 * Locates one button in a Qt-based window's UI Automation tree and returns its screen rectangle,
 * or nothing. FindNavigationButtons derives a probe point from the given bounds and hands it to
 * FindRightmostButton. FindRightmostButton queries every matching button descendant and keeps
 * those whose rectangle sits inside the probe region. It then keeps those whose control-view
 * parent and grandparent carry the expected class names, and picks the lowest, then rightmost,
 * one. Debug logging of the choice is optional, and automation failures are absorbed so that a
 * vanished or unreadable element drops out instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using log4net;
using Vanara.PInvoke;
using Condition = System.Windows.Automation.Condition;

namespace App.Screenshots
{
    internal static class NavigationTreeProbe
    {
        /// <summary>
        /// Class names are compared ordinally, so these must match the target's reported casing
        /// exactly.
        /// </summary>
        private const String BottomWidgetClassName = "KcfdNavigationTreeBottomWidget";
        private const String NavigationTreeClassName = "KcfdNavigationTree";
        private const String ButtonClassName = "kd::KDButton";
        private const String FrameworkId = "Qt";
        /// <summary>
        /// Both offsets are added to the pixel bounds as they are, with no scaling applied.
        /// </summary>
        private const int LeftOffsetDips = 320;
        private const int BottomOffsetDips = 160;
        private const int MinButtonWidth = 40;
        private const int MinButtonHeight = 20;
        private static readonly ILog Log = LogManager.GetLogger(typeof(NavigationTreeProbe));
        /// <summary>
        /// Built once and reused for every search; all five properties must match, so disabled or
        /// offscreen buttons never reach the rectangle checks.
        /// </summary>
        private static readonly Condition ButtonCondition = BuildButtonCondition();

        /// <summary>
        /// Returns either an empty list or a list holding exactly one rectangle.
        /// </summary>
        internal static IReadOnlyList<Rectangle> FindNavigationButtons(HWND mainWindow, Rectangle bounds)
        {
            if (mainWindow.IsNull)
            {
                return Array.Empty<Rectangle>();
            }

            AutomationElement root = AutomationElement.FromHandle(mainWindow.DangerousGetHandle());
            if (root == null)
            {
                return Array.Empty<Rectangle>();
            }

            // The probe point bounds the search region: candidates must end at or left of probeX
            // and start at or below probeY. With Left=100 and Bottom=900 the region is Right<=420
            // and Top>=740.
            Int32 probeX = bounds.Left + LeftOffsetDips;
            Int32 probeY = bounds.Bottom - BottomOffsetDips;
            FoundButton? rightmost = FindRightmostButton(root, mainWindow, probeX, probeY);
            return rightmost == null
                ? Array.Empty<Rectangle>()
                : new[] { rightmost.Value.Rect };
        }

        /// <summary>
        /// Passes only rectangles that are non-empty, fully numeric, at least 40x20, and inside the
        /// probe region. The region test uses virtualRight as a right limit and minTop as a top
        /// limit.
        /// </summary>
        private static Boolean IsFinite(Rect rect, Int32 virtualRight, Int32 minTop)
        {
            if (rect.IsEmpty)
            {
                return false;
            }

            if (Double.IsNaN(rect.Left) || Double.IsNaN(rect.Top) || Double.IsNaN(rect.Right) || Double.IsNaN(rect.Bottom))
            {
                return false;
            }

            if (Double.IsInfinity(rect.Left) || Double.IsInfinity(rect.Top) || Double.IsInfinity(rect.Right) || Double.IsInfinity(rect.Bottom))
            {
                return false;
            }

            if (rect.Width < MinButtonWidth || rect.Height < MinButtonHeight)
            {
                return false;
            }

            // A button with Top=760 and Right=400 passes the example region from
            // FindNavigationButtons, while one with Right=430 fails.
            return rect.Top >= minTop && rect.Right <= virtualRight;
        }

        /// <summary>
        /// Floors the left and top edges and ceils the right and bottom edges, so the integer
        /// rectangle always covers the fractional one. For example, 10.4..50.2 becomes 10..51.
        /// </summary>
        private static Rectangle ToRectangle(Rect rect)
        {
            Int32 left = Convert.ToInt32(Math.Floor(rect.Left));
            Int32 top = Convert.ToInt32(Math.Floor(rect.Top));
            Int32 right = Convert.ToInt32(Math.Ceiling(rect.Right));
            Int32 bottom = Convert.ToInt32(Math.Ceiling(rect.Bottom));
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static Condition BuildButtonCondition()
        {
            return new AndCondition(
                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
                new PropertyCondition(AutomationElement.ClassNameProperty, ButtonClassName),
                new PropertyCondition(AutomationElement.FrameworkIdProperty, FrameworkId),
                new PropertyCondition(AutomationElement.IsEnabledProperty, true),
                new PropertyCondition(AutomationElement.IsOffscreenProperty, false));
        }

        /// <summary>
        /// Returns null when no candidate survives both the rectangle filter and the parent-chain
        /// filter; logging only happens once a button is selected.
        /// </summary>
        private static FoundButton? FindRightmostButton(
            AutomationElement root,
            HWND mainWindow,
            Int32 probeX,
            Int32 probeY)
        {
            List<FoundButton> buttons               = FindButtonsByRect(root, ButtonCondition, probeX, probeY, out Int32 allButtonDescendants);
            List<FoundButton> navigationButtons     = buttons.Where(x => IsInsideNavigationTree(x.Element)).ToList();
            if (navigationButtons.Count == 0)
            {
                return null;
            }

            // Ordering is by bottom edge first, so the lowest button wins even if a higher one
            // lies further right. With A at Bottom=800, Right=300 and B at Bottom=790, Right=400,
            // A is chosen.
            FoundButton selected = navigationButtons
                                  .OrderByDescending(x => x.Rect.Bottom)
                                  .ThenByDescending(x => x.Rect.Right)
                                  .First();
            LogCandidates(mainWindow, allButtonDescendants, navigationButtons.Count, selected);
            return selected;
        }

        /// <summary>
        /// The out count is taken before rectangle filtering, so the log can compare raw matches
        /// with qualified ones.
        /// </summary>
        private static List<FoundButton> FindButtonsByRect(
            AutomationElement root,
            Condition condition,
            Int32 probeX,
            Int32 probeY,
            out Int32 allButtonDescendants)
        {
            AutomationElementCollection elements         = root.FindAll(TreeScope.Descendants, condition);
            allButtonDescendants                         = elements.Count;
            List<FoundButton> buttons                    = new List<FoundButton>(elements.Count);
            foreach (AutomationElement element in elements.Cast<AutomationElement>())
            {
                try
                {
                    // An element can disappear between FindAll and this read; that throws
                    // ElementNotAvailableException, and the element is simply skipped.
                    Rect rect = element.Current.BoundingRectangle;
                    if (!IsFinite(rect, probeX, probeY))
                    {
                        continue;
                    }

                    buttons.Add(new FoundButton(element, ToRectangle(rect)));
                }
                catch (ElementNotAvailableException)
                {
                }
            }

            return buttons;
        }

        /// <summary>
        /// Requires the immediate control-view parent to be the navigation tree and the grandparent
        /// to be the bottom widget. A null parent yields an empty class name and fails the first
        /// test. Any exception during the walk counts as not inside.
        /// </summary>
        private static Boolean IsInsideNavigationTree(AutomationElement element)
        {
            try
            {
                AutomationElement parent      = TreeWalker.ControlViewWalker.GetParent(element);
                // An unreadable class comes back as "<unreadable>", which never equals the
                // expected name, so such elements are rejected.
                if (!String.Equals(GetString(parent, AutomationElement.ClassNameProperty), NavigationTreeClassName, StringComparison.Ordinal))
                {
                    return false;
                }

                AutomationElement ancestor    = TreeWalker.ControlViewWalker.GetParent(parent);
                return String.Equals(GetString(ancestor, AutomationElement.ClassNameProperty), BottomWidgetClassName, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless debug logging is on. A failure while gathering details is logged as
        /// a warning and does not affect the selection already returned.
        /// </summary>
        private static void LogCandidates(HWND mainWindow, Int32 allButtonDescendants, Int32 qualifiedButtonCount, FoundButton selectedButton)
        {
            if (!Log.IsDebugEnabled)
            {
                return;
            }

            try
            {
                AutomationElement element     = selectedButton.Element;
                AutomationElement parent      = TreeWalker.ControlViewWalker.GetParent(element);
                AutomationElement ancestor    = parent != null ? TreeWalker.ControlViewWalker.GetParent(parent) : null;
                String controlType            = SafeControlType(element);
                Log.DebugFormat(
                    "Rightmost navigation button selection: Main={0}, DescendantButtons={1}, QualifiedButtons={2}, SelectedRect={3}, ControlType={4}, LocalizedControlType={5}, ClassName={6}, AutomationId={7}, Name={8}, Framework={9}, HelpText={10}, AccessKey={11}, HasInvokePattern={12}, Parent={13}, Ancestor={14}",
                    FormatHandle(mainWindow),
                    allButtonDescendants,
                    qualifiedButtonCount,
                    FormatRect(selectedButton.Rect),
                    controlType,
                    GetString(element, AutomationElement.LocalizedControlTypeProperty),
                    GetString(element, AutomationElement.ClassNameProperty),
                    GetString(element, AutomationElement.AutomationIdProperty),
                    GetString(element, AutomationElement.NameProperty),
                    GetString(element, AutomationElement.FrameworkIdProperty),
                    GetString(element, AutomationElement.HelpTextProperty),
                    GetString(element, AutomationElement.AccessKeyProperty),
                    SupportsInvokePattern(element),
                    Describe(parent),
                    Describe(ancestor));
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to write rightmost navigation button diagnostics.", ex);
            }
        }

        /// <summary>
        /// Prefers the ControlType's programmatic name; other values fall back to Convert.ToString,
        /// and a failed read yields "&lt;unreadable&gt;".
        /// </summary>
        private static String SafeControlType(AutomationElement element)
        {
            try
            {
                Object value = element.GetCurrentPropertyValue(AutomationElement.ControlTypeProperty, true);
                return value is ControlType controlType ? controlType.ProgrammaticName : Convert.ToString(value);
            }
            catch
            {
                return "<unreadable>";
            }
        }

        /// <summary>
        /// Separates an absent value (null element, unsupported or null property → empty string)
        /// from a failed read (→ "&lt;unreadable&gt;").
        /// </summary>
        private static String GetString(AutomationElement element, AutomationProperty property)
        {
            if (element == null)
            {
                return String.Empty;
            }

            try
            {
                Object value = element.GetCurrentPropertyValue(property, true);
                return value == AutomationElement.NotSupported || value == null
                    ? String.Empty
                    : Convert.ToString(value);
            }
            catch
            {
                return "<unreadable>";
            }
        }

        /// <summary>
        /// Any failure while checking the pattern is reported as unsupported rather than thrown.
        /// </summary>
        private static Boolean SupportsInvokePattern(AutomationElement element)
        {
            try
            {
                return element.TryGetCurrentPattern(InvokePattern.Pattern, out _);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Produces a compact text form such as "&lt;type&gt;{class=…,automationId=…,name=…}", with
        /// doubled braces giving literal braces.
        /// </summary>
        private static String Describe(AutomationElement element)
        {
            if (element == null)
            {
                return "<none>";
            }

            return String.Format(
                "{0}{{class={1},automationId={2},name={3}}}",
                SafeControlType(element),
                GetString(element, AutomationElement.ClassNameProperty),
                GetString(element, AutomationElement.AutomationIdProperty),
                GetString(element, AutomationElement.NameProperty));
        }

        private static String FormatRect(Rectangle rect)
        {
            return String.Format("L:{0},T:{1},R:{2},B:{3},W:{4},H:{5}", rect.Left, rect.Top, rect.Right, rect.Bottom, rect.Width, rect.Height);
        }

        private static String FormatHandle(HWND handle)
        {
            // The handle is widened to 64 bits and printed in uppercase hex.
            return String.Format("0x{0:X}", handle.DangerousGetHandle().ToInt64());
        }

        /// <summary>
        /// Keeps the element together with its rounded rectangle, so sorting and logging reuse the
        /// rectangle computed once instead of re-querying the element.
        /// </summary>
        private struct FoundButton
        {
            internal FoundButton(AutomationElement element, Rectangle rect)
            {
                Element = element;
                Rect    = rect;
            }

            internal AutomationElement Element { get; }

            internal Rectangle Rect { get; }
        }
    }
}
