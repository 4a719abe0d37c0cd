namespace Belravel.Live.Client
{
    /// <summary>
    /// A base for classes that can decorate an <see cref="ILiveItem"/>.
    /// </summary>
    internal abstract partial class LiveItemDecorator : LiveItem, ILiveItemDecorator
    {
        private ILiveItem m_decoratee;

        public virtual ILiveItem DecoratedItem
        {
            get { return m_decoratee; }
        }
    }
}
