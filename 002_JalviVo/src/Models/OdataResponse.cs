namespace JalviVo.Models
{
    /// <summary>
    /// The body of an OData read; the records are in "value".
    /// </summary>
    public class OdataResponse<T>
    {
        public T Value { get; set; }
    }
}
