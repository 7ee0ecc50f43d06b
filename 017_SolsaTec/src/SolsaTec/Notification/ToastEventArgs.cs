/*
 * Event arguments carrying one untyped payload, set once at construction and exposed read-only
 * through Args.
 */
using System;
using System.Windows.Forms;
using Microsoft.Toolkit.Uwp.Notifications;
using SolsaTec.Commands;
using SolsaTec.Context;
using SolsaTec.Helpers;

namespace SolsaTec.Notification
{
    public class ToastEventArgs : EventArgs
    {
        public ToastEventArgs(object args) { this._args = args; }
        private readonly object _args;
        public object Args => _args;
    }
}
