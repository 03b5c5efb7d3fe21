// Stand-in for ScriptHookDotNet and the GTA IV game world, which no registry serves. It holds only the members
// that src/TrafficMaker.cs calls, plus what the host's side needs to drive the script: lay out street points,
// set up the player, raise Tick, and list and clear what the world holds. Real use needs the real game and
// ScriptHookDotNet instead. The world is flat: distances are taken in 2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo2D(Vector3 other)
        {
            return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }
    }

    public class Model
    {
        public string Name { get; }

        public Model(string name)
        {
            Name = name;
        }

        public static implicit operator Model(string name)
        {
            return new Model(name);
        }
    }

    public enum VehicleSeat { Driver }

    public abstract class Entity
    {
        public Model Model { get; }
        public Vector3 Position { get; set; }
        // Degrees, counter-clockwise; 0 faces +Y.
        public float Heading { get; set; }
        public bool Deleted { get; private set; }
        public bool LeftToGame { get; private set; }

        protected Entity(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
        }

        // The offset is X right, Y forward, Z up, turned by the heading.
        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            double angle = Heading * Math.PI / 180.0;
            float sin = (float)Math.Sin(angle), cos = (float)Math.Cos(angle);
            return new Vector3(Position.X + offset.X * cos - offset.Y * sin,
                               Position.Y + offset.X * sin + offset.Y * cos,
                               Position.Z + offset.Z);
        }

        public void NoLongerNeeded()
        {
            LeftToGame = true;
        }

        public void Delete()
        {
            Deleted = true;
            World.Entities.Remove(this);
        }
    }

    public class Vehicle : Entity
    {
        public float Speed { get; set; }
        public bool EngineRunning { get; set; }

        internal Vehicle(Model model, Vector3 position) : base(model, position) { }

        public void PlaceOnNextStreetProperly()
        {
            Position = World.GetNextPositionOnStreet(Position);
        }

        public bool isSeatFree(VehicleSeat seat)
        {
            return !World.Peds.Any(ped => ped.CurrentVehicle == this && ped.Seat == seat);
        }
    }

    public class Ped : Entity
    {
        public Vehicle CurrentVehicle { get; private set; }
        public VehicleSeat Seat { get; private set; }
        public Vehicle CruiseVehicle { get; private set; }
        public float CruiseSpeed { get; private set; }
        public PedTasks Task { get; }

        internal Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new PedTasks(this);
        }

        public bool isInVehicle()
        {
            return CurrentVehicle != null;
        }

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            Seat = seat;
            Position = vehicle.Position;
        }

        public class PedTasks
        {
            readonly Ped ped;

            internal PedTasks(Ped ped)
            {
                this.ped = ped;
            }

            public void CruiseWithVehicle(Vehicle vehicle, float speed, bool obeyTrafficLaws)
            {
                // Unlike the game, where the ped then drives off, this only records the vehicle
                // and speed, and obeyTrafficLaws is ignored.
                ped.CruiseVehicle = vehicle;
                ped.CruiseSpeed = speed;
            }
        }
    }

    public class Player
    {
        public Ped Character { get; set; }
        public bool CanControlCharacter { get; set; } = true;
    }

    public static class World
    {
        public static readonly List<Vector3> StreetPoints = new List<Vector3>();
        public static readonly List<Entity> Entities = new List<Entity>();
        public static Player Player { get; private set; } = new Player();
        // The game clock, in ms.
        public static int Time { get; set; }

        public static IEnumerable<Vehicle> Vehicles => Entities.OfType<Vehicle>();
        public static IEnumerable<Ped> Peds => Entities.OfType<Ped>();

        public static void Clear()
        {
            StreetPoints.Clear();
            Entities.Clear();
            Player = new Player();
            Time = 0;
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            Vehicle vehicle = new Vehicle(model, position);
            Entities.Add(vehicle);
            return vehicle;
        }

        public static Ped CreatePed(Model model, Vector3 position)
        {
            Ped ped = new Ped(model, position);
            Entities.Add(ped);
            return ped;
        }

        public static Vector3 GetNextPositionOnStreet(Vector3 position)
        {
            return StreetPoints.OrderBy(point => point.DistanceTo2D(position)).First();
        }

        public static Vehicle GetClosestVehicle(Vector3 position, float radius)
        {
            return Vehicles.Where(vehicle => vehicle.Position.DistanceTo2D(position) <= radius)
                           .OrderBy(vehicle => vehicle.Position.DistanceTo2D(position)).FirstOrDefault();
        }
    }

    public abstract class Script
    {
        public int Interval { get; set; }
        public event EventHandler Tick;
        public Player Player => World.Player;

        // In the game the script pauses while the game goes on; here only the game clock moves on.
        public void Wait(int ms)
        {
            World.Time += ms;
        }

        public static bool Exists(Entity entity)
        {
            return entity != null && !entity.Deleted;
        }

        // The host's part: one tick of the script.
        public void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace GTA.Native
{
    // The script imports GTA.Native but calls nothing in it: this empty class only lets that import compile.
    public static class NativeCalls { }
}
