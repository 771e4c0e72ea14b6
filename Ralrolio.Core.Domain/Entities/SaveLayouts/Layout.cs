namespace Ralrolio.Core.Domain.Entities.SaveLayouts
{
    /// <summary>
    /// Disposición guardada de una rejilla de una pantalla para un usuario.
    /// </summary>
    public class Layout : Entity
    {
        public string Screen { get; set; }
        public string Grid { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsOriginalLayout { get; set; }
        public string StreamLayout { get; set; }
        public bool IsDefault { get; set; }
    }
}
