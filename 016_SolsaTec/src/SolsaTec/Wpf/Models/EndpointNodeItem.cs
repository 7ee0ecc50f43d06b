/*
 * Bindable list entry for one endpoint. Every setter goes through Prism's SetProperty, which
 * stores the value and raises PropertyChanged for that property only when the value changes.
 * Latency holds a placeholder string until a measured value is assigned, and the parameterless
 * constructor leaves Name and EndPoint null.
 */
using Prism.Mvvm;
using NSEndpoint = Downstream.ServerEndpoint;

namespace SolsaTec.Wpf.Models
{
    public class EndpointNodeItem : BindableBase
    {
        string name;
        string latency = "检测中";
        NSEndpoint endPoint;
        internal EndpointNodeItem(string name, NSEndpoint ep)
        {
            Name = name;
            EndPoint = ep;
        }
        public EndpointNodeItem()
        {
        }

        bool isCurrentNode;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }

        public string Latency
        {
            get => latency;
            set => SetProperty(ref latency, value, nameof(Latency));
        }


        internal NSEndpoint EndPoint
        {
            get => endPoint;
            set => SetProperty(ref endPoint, value, nameof(EndPoint));
        }
        public bool IsCurrentNode
        {
            get => isCurrentNode;
            set => SetProperty(ref isCurrentNode, value, nameof(IsCurrentNode));
        }
    }
}
