namespace Belravel.Live.Client
{
    internal abstract partial class LiveItemDecorator
    {
        /// <summary>
        /// Decorate an item: the decorator stands for the same native item.
        /// </summary>
        protected LiveItemDecorator(ILiveItem decoratee)
            : base(((LiveNode)decoratee).Handle, (LiveConnection)decoratee.Connection, decoratee.Name, decoratee.Size)
        {
            m_decoratee = decoratee;
        }
    }
}
