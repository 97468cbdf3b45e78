/*
 * Adds an optional payload of any reference type to the outcome model.
 */
namespace RzpLibrary.Base
{
    public class BaseResponseModel<T> : BaseModel where T : class
    {
        public BaseResponseModel()
        {

        }
        public BaseResponseModel(T Entity)
        {
            this.Entity = Entity;
        }

        /// <summary>
        /// Marks an error but can still carry a partial entity, which defaults to null.
        /// </summary>
        public BaseResponseModel(Exception exp, T? Entity = null) : base(exp)
        {
            this.Entity = Entity;
        }
        public T? Entity { get; set; }
    }
}
