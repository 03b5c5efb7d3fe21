/*
 * Parses a mode (on foot, or a driving speed), a position, a heading and a tick count from the
 * command line, then lays out a grid of street points and places the player, in a car when
 * driving. It then runs one traffic script tick after tick. Each tick moves the game clock on by
 * the script's interval and raises Tick. It then compares the vehicle list from before and after
 * to print what that tick spawned, with each new vehicle's driver.
 */
using System;
using System.Globalization;
using System.Linq;
using GTA;
using TrafficControlCS;

namespace TrafficMakerExample
{
    // The host's part, on the stubs/ stand-in: lays out streets, places the player, creates the script and
    // raises its Tick, then prints what each tick spawned.
    class Program
    {
        const string Usage = "usage: dotnet run --project example -- foot|SPEED X Y HEADING TICKS";

        static int Main(string[] args)
        {
            // speed starts at 0 because the "foot" case skips its TryParse, so nothing else
            // assigns it; x, y and heading are always assigned once the check below fails.
            float speed = 0.0f, x, y, heading;
            int ticks;
            CultureInfo c = CultureInfo.InvariantCulture;
            // Invariant culture makes "12.5" parse in any locale; for example "foot 0 0 90 3" runs
            // three ticks on foot, while a tick count under 1 exits with code 2.
            if (args.Length != 5 || (args[0] != "foot" && !float.TryParse(args[0], NumberStyles.Float, c, out speed))
                || !float.TryParse(args[1], NumberStyles.Float, c, out x) || !float.TryParse(args[2], NumberStyles.Float, c, out y)
                || !float.TryParse(args[3], NumberStyles.Float, c, out heading) || !int.TryParse(args[4], out ticks) || ticks < 1)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // Streets every 100 m from -300 to 300 both ways, a point every 5 m.
            for (int line = -300; line <= 300; line += 100)
            {
                // 7 lines times 121 points times 2 directions gives 1694 points; crossings appear
                // twice.
                for (int along = -300; along <= 300; along += 5)
                {
                    World.StreetPoints.Add(new Vector3(line, along, 0.0f));
                    World.StreetPoints.Add(new Vector3(along, line, 0.0f));
                }
            }

            Ped player = World.CreatePed("PLAYER", new Vector3(x, y, 0.0f));
            player.Heading = heading;
            World.Player.Character = player;
            if (args[0] != "foot")
            {
                Vehicle car = World.CreateVehicle("SULTAN", player.Position);
                car.Heading = heading;
                car.Speed = speed;
                player.WarpIntoVehicle(car, VehicleSeat.Driver);
            }

            TrafficControl script = new TrafficControl();
            for (int tick = 1; tick <= ticks; tick++)
            {
                // The script's own Wait calls also move the clock, so the printed time can run
                // ahead of tick times Interval.
                World.Time += script.Interval;
                Vehicle[] before = World.Vehicles.ToArray();
                script.RaiseTick();
                // Except compares by reference, and a vehicle deleted during the tick is not
                // counted.
                Vehicle[] spawned = World.Vehicles.Except(before).ToArray();
                Console.WriteLine("tick {0}, game time {1} ms: {2}", tick, World.Time, spawned.Length == 0 ? "spawned nothing" : "spawned " + spawned.Length);
                foreach (Vehicle vehicle in spawned)
                {
                    // First throws if a spawned vehicle has no ped in it.
                    Ped driver = World.Peds.First(ped => ped.CurrentVehicle == vehicle);
                    Console.WriteLine(string.Format(c, "  {0,-11} at ({1:0.0}, {2:0.0}), {3:0.0} m from the player, driver {4} cruising at {5}",
                        vehicle.Model.Name, vehicle.Position.X, vehicle.Position.Y, vehicle.Position.DistanceTo2D(player.Position), driver.Model.Name, driver.CruiseSpeed));
                }
            }
            return 0;
        }
    }
}
