/*
 * Keeps one static list of Subscan objects, shared by the whole application.
 */
using System.Collections.Generic;

namespace RFCoordinator.Models
{
    public class Scan
    {


        public static List<Subscan> Subscans = new List<Subscan>();
    }
}
