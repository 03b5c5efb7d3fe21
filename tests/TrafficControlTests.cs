/*
 * Checks the traffic script against a small world: the constructor clears the static world, lays
 * three street points and puts the player at the origin facing +Y. Tick builds a new script,
 * raises it once and returns the vehicles it added by comparing the list before and after.
 * AssertSpawned checks each new car's place, speed and driver. Because the helper never moves the
 * clock, World.Time afterwards shows only what the script waited.
 */
using System.Linq;
using GTA;
using TrafficControlCS;
using Xunit;

namespace TrafficMakerTests
{
    // The stand-in's world is static: xunit runs the tests of one class one after another, each on a cleared world.
    public class TrafficControlTests
    {
        /// <summary>
        /// AssertSpawned only checks that the driver's model is one of these.
        /// </summary>
        static readonly string[] DriverModels = { "M_Y_CHOPSHOP_01", "M_Y_GBIK_LO_01", "M_Y_DOWNTOWN_02" };

        public TrafficControlTests()
        {
            World.Clear();
            // Street points beside the offsets the script looks at from the origin, heading 0.
            World.StreetPoints.AddRange(new[] { new Vector3(-5, 140, 0), new Vector3(80, 20, 0), new Vector3(-80, 20, 0) });
            World.Player.Character = World.CreatePed("PLAYER", new Vector3(0, 0, 0));
        }

        static void DriveAt(float speed)
        {
            Vehicle car = World.CreateVehicle("SULTAN", new Vector3(0, 0, 0));
            car.Speed = speed;
            World.Player.Character.WarpIntoVehicle(car, VehicleSeat.Driver);
        }

        // Raises one tick of a new script as the host does, and returns the vehicles it spawned.
        static Vehicle[] Tick()
        {
            Vehicle[] before = World.Vehicles.ToArray();
            new TrafficControl().RaiseTick();
            return World.Vehicles.Except(before).ToArray();
        }

        static void AssertSpawned(Vehicle vehicle, float x, float y, float speed)
        {
            // Three decimals absorb float error from the heading's sine and cosine.
            Assert.Equal(x, vehicle.Position.X, 3);
            Assert.Equal(y, vehicle.Position.Y, 3);
            Assert.True(vehicle.EngineRunning);
            Assert.Equal(speed, vehicle.Speed);
            // Exactly one ped may sit in the new car, and it must be the driver.
            Ped driver = Assert.Single(World.Peds, ped => ped.CurrentVehicle == vehicle);
            Assert.Equal(VehicleSeat.Driver, driver.Seat);
            Assert.Contains(driver.Model.Name, DriverModels);
            Assert.Same(vehicle, driver.CruiseVehicle);
            Assert.Equal(speed, driver.CruiseSpeed);
            // Both the car and its driver must have been passed back to the game with
            // NoLongerNeeded.
            Assert.True(vehicle.LeftToGame && driver.LeftToGame);
        }

        [Fact]
        public void StartSetsTwoSecondIntervalAndATickSpawns()
        {
            TrafficControl script = new TrafficControl();
            // The constructor sets this interval; no tick has run yet.
            Assert.Equal(2000, script.Interval);
            Assert.Empty(World.Vehicles);
            script.RaiseTick();
            Assert.NotEmpty(World.Vehicles);
        }

        [Fact]
        public void DrivingSpawnsTwoCarsAheadAtTen()
        {
            DriveAt(20);
            Vehicle[] spawned = Tick();
            Assert.Equal(2, spawned.Length);
            foreach (Vehicle vehicle in spawned)
            {
                // Both cars sit 2.8 m along X from the street point at (-5, 140).
                AssertSpawned(vehicle, -2.2f, 140, 10);
            }
            Assert.Equal(6000, World.Time);
        }

        [Fact]
        public void StoppedAlsoSpawnsCrossTrafficRightAndLeftAtEight()
        {
            DriveAt(0);
            Vehicle[] spawned = Tick();
            Assert.Equal(4, spawned.Length);
            AssertSpawned(spawned[0], -2.2f, 140, 10);
            // The cross-traffic points at (80, 20) and (-80, 20) plus the same 2.8 m give 82.8 and
            // -77.2.
            AssertSpawned(spawned[1], 82.8f, 20, 8);
            AssertSpawned(spawned[2], -2.2f, 140, 10);
            AssertSpawned(spawned[3], -77.2f, 20, 8);
            Assert.Equal(14000, World.Time);
        }

        [Fact]
        public void OnFootSpawnsOneCarAtLeast60MetresAwayAtEight()
        {
            World.StreetPoints.Clear();
            World.StreetPoints.AddRange(new[] { new Vector3(0, 80, 0), new Vector3(80, 0, 0), new Vector3(-80, 0, 0) });
            Vehicle vehicle = Assert.Single(Tick());
            // Any of the three points may be used, so the test finds the one within 3 m of the
            // car.
            Vector3 street = World.StreetPoints.Single(point => point.DistanceTo2D(vehicle.Position) < 3);
            AssertSpawned(vehicle, street.X + 2.8f, street.Y, 8);
            Assert.Equal(4000, World.Time);
        }

        // Pass 1 ends the tick under 80 m, pass 3 under 70 m, when driving faster than 50 with a vehicle near the point.
        [Theory]
        [InlineData(60, 75, true, 0)]
        [InlineData(50, 75, true, 2)]
        [InlineData(60, 85, true, 2)]
        [InlineData(60, 75, false, 2)]
        [InlineData(60, 65, false, 1)]
        public void FastDrivingEndsTheTickNearAStreetPointWithAVehicle(float speed, float streetY, bool parked, int cars)
        {
            World.StreetPoints.Clear();
            World.StreetPoints.Add(new Vector3(-5, streetY, 0));
            if (parked)
            {
                // The parked vehicle stands 6 m beyond the street point, which lies about 75.2 m
                // from the player at y 75 and about 65.2 m at y 65.
                World.CreateVehicle("PONY", new Vector3(-5, streetY + 6, 0));
            }
            DriveAt(speed);
            // For example, at speed 60 with y 65 and no vehicle, the point is under 70 m, so one
            // car comes before the tick ends.
            Assert.Equal(cars, Tick().Length);
        }

        [Theory]
        [InlineData(60, -80, 1)]
        [InlineData(80, -60, 3)]
        public void StoppedCrossStreetPointUnder70MetresEndsTheTick(float rightX, float leftX, int cars)
        {
            World.StreetPoints.Clear();
            World.StreetPoints.AddRange(new[] { new Vector3(-5, 140, 0), new Vector3(rightX, 20, 0), new Vector3(leftX, 20, 0) });
            DriveAt(0);
            // A point at (60, 20) or (-60, 20) lies about 63.2 m away: on the right it stops the
            // tick after one car, on the left after three.
            Assert.Equal(cars, Tick().Length);
        }

        [Theory]
        [InlineData(50, true)]
        [InlineData(80, false)]
        public void OnFootNothingSpawnsUnder60MetresOrWithoutControl(float distance, bool canControl)
        {
            World.StreetPoints.Clear();
            World.StreetPoints.AddRange(new[] { new Vector3(0, distance, 0), new Vector3(distance, 0, 0), new Vector3(-distance, 0, 0) });
            World.Player.CanControlCharacter = canControl;
            Assert.Empty(Tick());
            // A clock still at 0 shows that the script never waited.
            Assert.Equal(0, World.Time);
        }
    }
}
