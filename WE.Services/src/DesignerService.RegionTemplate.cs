using WE.Services.Interfaces.Business;


namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region ctor
        #endregion ctor

        #region props
        #endregion props

        #region IXXXService
        #endregion IXXXService

        #region privat func
        #endregion privat func

        #region public func
        #endregion public func
    }
}
