using System.Timers;

using System.IO.Ports;

using LogShowAndSave;

using Model;
using BLL;
using UniversalProject;


namespace SimulatedConcentrator
{
}
