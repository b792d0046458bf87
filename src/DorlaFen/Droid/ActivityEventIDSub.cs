/*
 * Names two media sources as enum values: camera and gallery.
 */
namespace DorlaFen.Droid
{
    public enum ActivityEventIDSub { camera, gallery };
    
}
