using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Collapsed helper that copies In to Out whenever In changes, making the flow one way.
    /// </summary>
    public class Proxy : FrameworkElement
    {
        public static readonly DependencyProperty InProperty;
        public static readonly DependencyProperty OutProperty;
        public Proxy()
        { 
            this.Visibility= Visibility.Collapsed;
        }
        static Proxy()
        {
            var inPropertyMetadata = new FrameworkPropertyMetadata(new PropertyChangedCallback((p, args) =>
            {
                // Out is written only when it has a binding, so an unbound proxy never stores a
                // local Out value.
                if (BindingOperations.GetBinding(p, OutProperty) != null)
                {
                    (p as Proxy).Out = args.NewValue;
                }
                return;
            }));
            inPropertyMetadata.BindsTwoWayByDefault = false;
            inPropertyMetadata.DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            InProperty = DependencyProperty.Register("In", typeof(object), typeof(Proxy), inPropertyMetadata);

            var outPropertyMetadata = new FrameworkPropertyMetadata(
                new PropertyChangedCallback((p, args) =>
                {
                    var source = DependencyPropertyHelper.GetValueSource(p, args.Property);

                    // Changes from a binding or style, not from a local set, are undone by the
                    // code below.
                    if (source.BaseValueSource != BaseValueSource.Local)
                    {
                        var proxy = p as Proxy;
                        var oldValue = proxy.In;
                        var newValue = args.NewValue;

                        //first test for reference inequality, as this
                        //is faster than calling Equals
                        if (!object.ReferenceEquals(newValue, oldValue))
                        {
                            //Reset the original value on the proxy
                            //ensuring that the original target object
                            //value is preserved. 

                            Dispatcher.CurrentDispatcher.
                            BeginInvoke(DispatcherPriority.DataBind,
                            (Action)(() => proxy.Out = proxy.In));
                        }
                    }
                }));
            // Out binds two way by default so the copied In value is pushed back to Out's source.
            outPropertyMetadata.BindsTwoWayByDefault = true;
            outPropertyMetadata.DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            OutProperty = DependencyProperty.Register("Out", typeof(object), typeof(Proxy), outPropertyMetadata);
        }
        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }
        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }
    }
}
