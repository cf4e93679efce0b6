/*
 * Holds an average rating together with an integer count.
 */
namespace CydeNo.Services.Entities.Place
{
    public class Ratings
    {
        public double Average { get; set; } 

        public int Count { get; set; }
    }
}
