namespace JalviVo.Models
{
    /// <summary>
    /// One entity type, by class name, that has records newer than the versions the app sent.
    /// </summary>
    public class GetVolumeResponse
    {
        public string Entity { get; set; }
    }
}
