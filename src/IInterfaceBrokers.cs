using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Filemanageri {
    /// <summary>Interface brokers for the connector</summary>
    public interface IInterfaceBrokers {
        #region Filemanageri interface
        /// <summary>The interface broker for the filemanageri interface</summary>
        InterfaceBroker Filemanageri { get; }
        #endregion Filemanageri interface

    }
}
