/*
 * Spawns extra traffic around the player on a timer. Each tick runs up to four blocks while the
 * player is in a vehicle, or one block on foot. Every block picks a random vehicle model and
 * driver model, turns an offset from the player into a street position, creates a car and then a
 * driver, seats the driver, sets the car cruising and finally hands both back to the game. The
 * blocks share the class fields as scratch state and reset them before use. A return inside any
 * block ends the whole tick, and the Wait calls pause the script in the middle of the tick, so one
 * tick can last several seconds.
 */
using System;
using GTA;
using GTA.Native;

namespace TrafficControlCS
{
    /// <summary>
    /// A Script subclass whose only behaviour comes from the Tick handler registered in its
    /// constructor.
    /// </summary>
    public class TrafficControl : Script
    {
        // +++++++++++++++++++++++++++++++++++++++++++++
        string[] vehiclenamesarray = new string[] { "ADMIRAL", "BANSHEE", "BENSON", "BIFF", "BLISTA", "BOBCAT", "BOXVILLE", "BUCCANEER",
                                                    "BURRITO", "BURRITO2", "BUS", "CAVALCADE", "CHAVOS", "COGNOSCENTI", "COMET", "COQUETTE",
                                                    "DF8", "DILETTANTE", "DUKES", "E109", "EMPEROR", "EMPEROR2", "ESPERANTO", "FACTION", "FELTZER", "FEROCI", "FIRETRUK", "FLATBED", "FORTUNE",
                                                    "FUTO", "FXT", "HABANERO", "HAKUMAI", "HUNTLEY", "INFERNUS", "INGOT", "INTRUDER", "LANDSTALKER", "LOKUS", "MANANA",
                                                    "MARBELLA", "MERIT", "MINIVAN", "MOONBEAM", "MULE", "ORACLE", "PATRIOT", "PACKER", "PERENNIAL", "PEYOTE", "PHANTOM", "PINNACLE",
                                                    "PMP600", "PONY", "PREMIER", "PRES", "PRIMO", "RANCHER", "REBLA", "RUINER", "SABRE", "SABRE2", "SABREGT", "SCHAFTER", "SENTINEL",
                                                    "SOLAIR", "SPEEDO", "STALION", "STEED", "STRATUM", "STRETCH", "SULTAN", "SULTANRS", "SUPERGT", "TURISMO", "URANUS", "VIGERO", "VIGERO2",
                                                    "VINCENT", "VIRGO", "VOODOO", "WASHINGTON", "WILLARD", "YANKEE", "BOBBER", "FAGGIO", "HELLFURY", "NRG900", "PCJ", "SANCHEZ", "ZOMBIEB" };

        /// <summary>
        /// Driver ped models. One is picked per spawn and assigned to PedModel, using the same
        /// string-to-Model conversion as PedModel's initializer.
        /// </summary>
        string[] modelnamesarray = new string[] { "M_Y_CHOPSHOP_01", "M_Y_GBIK_LO_01", "M_Y_DOWNTOWN_02" };
        
        // +++++++++++++++++++++++++++++++++++++++++++++
        Vehicle PlayerVehicle = null;
        /// <summary>
        /// The car spawned by the current block. It is set to null at the start of every block so
        /// the creation loop runs again instead of finding the previous block's car still existing.
        /// </summary>
        Vehicle NPCVehicle = null;
        /// <summary>
        /// The driver for the current block. It is reset to null like NPCVehicle so the ped
        /// creation loop does not skip on a leftover ped.
        /// </summary>
        Ped SelectedDriver = null;
        /// <summary>
        /// This initial value is overwritten by every block before CreatePed runs, so it never
        /// reaches a spawn.
        /// </summary>
        Model PedModel = "M_Y_CHOPSHOP_01";
        /// <summary>
        /// The vehicle model name for the current block, taken from vehiclenamesarray and wrapped
        /// in new Model when the car is created.
        /// </summary>
        string randomVehicle = null;
        /// <summary>
        /// A point given in the frame of the player's car or ped, before
        /// World.GetNextPositionOnStreet turns it into SpawnPosition.
        /// </summary>
        Vector3 OffsetPosition = new Vector3(0.0f, 0.0f, 0.0f);
        Vector3 SpawnPosition = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Replaced with a new instance at the start of every block before the model indices are
        /// drawn.
        /// </summary>
        Random rnd = new Random();
        // +++++++++++++++++++++++++++++++++++++++++++++

        public TrafficControl()
        {
            // Interval is in milliseconds, so this sets a 2 second tick.
            Interval = 2 * 1000;
            // This is the only event subscription, so all spawning happens inside
            // Randomcarspawning.
            Tick += Randomcarspawning;
        }
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // Runs every 2 seconds and depending where the player faces will spawn NPC cars.
    void Randomcarspawning(object sender, EventArgs e)
        {
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
            if (Player.Character.isInVehicle())
                    {

                    // This first block runs whenever the player is in a vehicle, at any speed. It
                    // targets a street point ahead of the car. The current vehicle is read again
                    // in every block because the Wait calls between blocks let the game run on.
                    PlayerVehicle = Player.Character.CurrentVehicle;
                    NPCVehicle = null;
                    SelectedDriver = null;
                    rnd = new Random();
                    // Next(0, Length) excludes the upper bound, so the index covers every entry
                    // from the first to the last. For the three driver models that is 0, 1 or 2.
                    randomVehicle = vehiclenamesarray[rnd.Next(0, vehiclenamesarray.Length)];
                    PedModel = modelnamesarray[rnd.Next(0, modelnamesarray.Length)];

                    // The offset is in the car's own frame: x of -5 is five units to its left, y
                    // of 140 is 140 units ahead, and z of 0 keeps the car's height.
                    OffsetPosition = PlayerVehicle.GetOffsetPosition(new Vector3(-5.0f, 140.0f, 0.0f));
                    SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition);

                    // The tick is skipped only when all three conditions hold: the point is under
                    // 80 units away, the player's speed is above 50, and some vehicle is within 7
                    // units of the point. At speed 60, with the point 75 away and a car beside it,
                    // the handler returns and none of the later blocks run this tick. At speed 40
                    // the same point still gets a car.
                    if (PlayerVehicle.Position.DistanceTo2D(SpawnPosition) < 80 && PlayerVehicle.Speed > 50.0f && World.GetClosestVehicle(SpawnPosition, 7.0f) != null)
                        {
                        return;
                        }

                        // Calls CreateVehicle again and again until Exists reports a live vehicle.
                        // There is no Wait between attempts.
                        while (!Exists(NPCVehicle))
                                    {
                                    NPCVehicle = World.CreateVehicle(new Model(randomVehicle), SpawnPosition);
                                    }
                                NPCVehicle.EngineRunning = true;
                                // The car is first aligned to the street. Then it is shifted 2.8
                                // units along its own x axis, to its right. Because the shift uses
                                // the car's heading after alignment, these two steps must stay in
                                // this order.
                                NPCVehicle.PlaceOnNextStreetProperly();
                                NPCVehicle.Position = NPCVehicle.GetOffsetPosition(new Vector3(2.8f, 0.0f, 0.0f));

                        while (!Exists(SelectedDriver))
                                    {
                                    // The ped is created 200 units above the car and is only put
                                    // into the car by the warp below. Each failed attempt waits 10
                                    // ms, which lets the game run before the next try.
                                    SelectedDriver = World.CreatePed(PedModel, NPCVehicle.GetOffsetPosition(new Vector3(0.0f, 0.0f, 200.0f)));
                                        if (!Exists(SelectedDriver))
                                        {
                                            Wait(10);
                                        }
                                    }
                                    // The car is checked again because the Waits in the ped loop
                                    // yield to the game. If the driver seat is taken, both the ped
                                    // and the car are deleted and the tick ends. If the car no
                                    // longer exists, only the ped is deleted.
                                    if (Exists(NPCVehicle) && NPCVehicle.isSeatFree(VehicleSeat.Driver))
                                            {
                                            SelectedDriver.WarpIntoVehicle(NPCVehicle, VehicleSeat.Driver);
                                            }
                                            else if (Exists(NPCVehicle))
                                                    {
                                                    SelectedDriver.NoLongerNeeded();
                                                    SelectedDriver.Delete();
                                                    NPCVehicle.NoLongerNeeded();
                                                    NPCVehicle.Delete();
                                                    return;
                                                    }
                                                    else
                                                    {
                                                    SelectedDriver.NoLongerNeeded();
                                                    SelectedDriver.Delete();
                                                    return;
                                                    }
                                // The driver is told to cruise at 10, and the car's speed is set
                                // to the same value directly.
                                SelectedDriver.Task.CruiseWithVehicle(NPCVehicle, 10.0f, true);
                                NPCVehicle.Speed = 10.0f;
                                // Holds the script here for 3 seconds while the pair is still
                                // script-owned. This pause is part of the tick, so the later
                                // blocks start at least 3 seconds later.
                                Wait(3 * 1000);
                            if (Exists(SelectedDriver))
                            {
                                // NoLongerNeeded hands the ped back to the game's own population
                                // handling. Each handle is checked with Exists first, because it
                                // may have gone during the wait.
                                SelectedDriver.NoLongerNeeded();
                            }
                            if (Exists(NPCVehicle))
                            {
                                NPCVehicle.NoLongerNeeded();
                            }
                }
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
            if (Player.Character.isInVehicle())
            {
            PlayerVehicle = Player.Character.CurrentVehicle;
                    // This second block spawns only when the player's car is almost stopped, below
                    // speed 3.
                    if (PlayerVehicle.Speed < 3.0f)
                    {
                                NPCVehicle = null;
                                SelectedDriver = null;
                                rnd = new Random();
                                randomVehicle = vehiclenamesarray[rnd.Next(0, vehiclenamesarray.Length)];
                                PedModel = modelnamesarray[rnd.Next(0, modelnamesarray.Length)];

                                // This point is 80 units to the right of the car and 20 ahead, to
                                // bring in a car on a side street.
                                OffsetPosition = PlayerVehicle.GetOffsetPosition(new Vector3(80.0f, 20.0f, 0.0f));

                                SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition);

                                // The street point must be at least 70 units from the car. If it
                                // is closer, the tick ends and the third and fourth blocks are
                                // skipped.
                                if (PlayerVehicle.Position.DistanceTo2D(SpawnPosition) < 70)
                                {
                                    return;
                                }
                                    while (!Exists(NPCVehicle))
                                    {
                                        NPCVehicle = World.CreateVehicle(new Model(randomVehicle), SpawnPosition);
                                    }
                                NPCVehicle.EngineRunning = true;
                                NPCVehicle.PlaceOnNextStreetProperly();
                                NPCVehicle.Position = NPCVehicle.GetOffsetPosition(new Vector3(2.8f, 0.0f, 0.0f));

                                while (!Exists(SelectedDriver))
                                {
                                    SelectedDriver = World.CreatePed(PedModel, NPCVehicle.GetOffsetPosition(new Vector3(0.0f, 0.0f, 200.0f)));
                                    if (!Exists(SelectedDriver))
                                    {
                                        Wait(10);
                                    }
                                }
                                if (Exists(NPCVehicle) && NPCVehicle.isSeatFree(VehicleSeat.Driver))
                                {
                                    SelectedDriver.WarpIntoVehicle(NPCVehicle, VehicleSeat.Driver);
                                }
                                else if (Exists(NPCVehicle))
                                {
                                    SelectedDriver.NoLongerNeeded();
                                    SelectedDriver.Delete();
                                    NPCVehicle.NoLongerNeeded();
                                    NPCVehicle.Delete();
                                    return;
                                }
                                else
                                {
                                    SelectedDriver.NoLongerNeeded();
                                    SelectedDriver.Delete();
                                    return;
                                }
                                // Side-street spawns cruise at 8 rather than 10, and the script
                                // waits 4 seconds before releasing them.
                                SelectedDriver.Task.CruiseWithVehicle(NPCVehicle, 8.0f, true);
                                NPCVehicle.Speed = 8.0f;
                                Wait(4 * 1000);
                                if (Exists(SelectedDriver))
                                {
                                    SelectedDriver.NoLongerNeeded();
                                }
                                if (Exists(NPCVehicle))
                                {
                                    NPCVehicle.NoLongerNeeded();
                                }
                    }
            }
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // Cars that drive ahead of you
            if (Player.Character.isInVehicle())
            {
            // This third block repeats the first one's offset ahead of the car, but skips at a
            // distance of 70 instead of 80. When neither block returns, a moving player gets two
            // cars spawned ahead per tick, each with a 3 second wait.
            PlayerVehicle = Player.Character.CurrentVehicle;
                                        NPCVehicle = null;
                                        SelectedDriver = null;
                                        rnd = new Random();
                                        randomVehicle = vehiclenamesarray[rnd.Next(0, vehiclenamesarray.Length)];
                                        PedModel = modelnamesarray[rnd.Next(0, modelnamesarray.Length)];

                                        OffsetPosition = PlayerVehicle.GetOffsetPosition(new Vector3(-5.0f, 140.0f, 0.0f));
                                        SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition);

                                        // The same three-part test as the first block, with the
                                        // distance lowered to 70. Spawn points between 70 and 80
                                        // units away can pass here even though they would have
                                        // been skipped in the first block.
                                        if (PlayerVehicle.Position.DistanceTo2D(SpawnPosition) < 70  && PlayerVehicle.Speed > 50.0f && World.GetClosestVehicle(SpawnPosition, 7.0f) != null)
                                        {
                                            return;
                                        }
                                            while (!Exists(NPCVehicle))
                                            {
                                                NPCVehicle = World.CreateVehicle(new Model(randomVehicle), SpawnPosition);
                                            }
                                        NPCVehicle.EngineRunning = true;
                                        NPCVehicle.PlaceOnNextStreetProperly();
                                        NPCVehicle.Position = NPCVehicle.GetOffsetPosition(new Vector3(2.8f, 0.0f, 0.0f));

                                        while (!Exists(SelectedDriver))
                                        {
                                            SelectedDriver = World.CreatePed(PedModel, NPCVehicle.GetOffsetPosition(new Vector3(0.0f, 0.0f, 200.0f)));
                                            if (!Exists(SelectedDriver))
                                            {
                                                Wait(10);
                                            }
                                        }
                                            if (Exists(NPCVehicle) && NPCVehicle.isSeatFree(VehicleSeat.Driver))
                                            {
                                                SelectedDriver.WarpIntoVehicle(NPCVehicle, VehicleSeat.Driver);
                                            }
                                            else if (Exists(NPCVehicle))
                                            {
                                                SelectedDriver.NoLongerNeeded();
                                                SelectedDriver.Delete();
                                                NPCVehicle.NoLongerNeeded();
                                                NPCVehicle.Delete();
                                                return;
                                            }
                                            else
                                            {
                                                SelectedDriver.NoLongerNeeded();
                                                SelectedDriver.Delete();
                                                return;
                                            }
                                        SelectedDriver.Task.CruiseWithVehicle(NPCVehicle, 10.0f, true);
                                        NPCVehicle.Speed = 10.0f;
                                        Wait(3 * 1000);
                            if (Exists(SelectedDriver))
                                            {
                                                SelectedDriver.NoLongerNeeded();
                                            }
                            if (Exists(NPCVehicle))
                                            {
                                                NPCVehicle.NoLongerNeeded();
                                            }
            }
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // Cars that drive ahead of you but away on your left side
                if (Player.Character.isInVehicle())
                {
                // This fourth block mirrors the second one on the left side. Its else branch
                // further down is the on-foot path, reached only when the player is not in a
                // vehicle.
                PlayerVehicle = Player.Character.CurrentVehicle;        
                            if (PlayerVehicle.Speed < 3.0f)
                            {
                    NPCVehicle = null;
                    SelectedDriver = null;
                    rnd = new Random();
                    randomVehicle = vehiclenamesarray[rnd.Next(0, vehiclenamesarray.Length)];
                    PedModel = modelnamesarray[rnd.Next(0, modelnamesarray.Length)];

                    // The x value of -80 puts the point 80 units to the car's left and 20 ahead,
                    // the mirror of the second block's offset.
                    OffsetPosition = PlayerVehicle.GetOffsetPosition(new Vector3(-80.0f, 20.0f, 0.0f));
                    SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition);

                    if (PlayerVehicle.Position.DistanceTo2D(SpawnPosition) < 70)
                    {
                        return;
                    }

                        while (!Exists(NPCVehicle))
                        {
                            NPCVehicle = World.CreateVehicle(new Model(randomVehicle), SpawnPosition);
                        }
                    NPCVehicle.EngineRunning = true;
                    NPCVehicle.PlaceOnNextStreetProperly();
                    NPCVehicle.Position = NPCVehicle.GetOffsetPosition(new Vector3(2.8f, 0.0f, 0.0f));

                            while (!Exists(SelectedDriver))
                            {
                                SelectedDriver = World.CreatePed(PedModel, NPCVehicle.GetOffsetPosition(new Vector3(0.0f, 0.0f, 200.0f)));
                                if (!Exists(SelectedDriver))
                                {
                                    Wait(10);
                                }
                            }
                            // Unlike the other blocks, the warp also requires the player's car,
                            // read again after the earlier waits, to be below 50. If it has
                            // reached 50 by now, the pair is deleted as if the seat were taken.
                            if (Exists(NPCVehicle) && NPCVehicle.isSeatFree(VehicleSeat.Driver) && PlayerVehicle.Speed < 50.0f)
                            {
                                SelectedDriver.WarpIntoVehicle(NPCVehicle, VehicleSeat.Driver);
                            }
                            else if (Exists(NPCVehicle))
                            {
                                SelectedDriver.NoLongerNeeded();
                                SelectedDriver.Delete();
                                NPCVehicle.NoLongerNeeded();
                                NPCVehicle.Delete();
                                return;
                            }
                            else
                            {
                                SelectedDriver.NoLongerNeeded();
                                SelectedDriver.Delete();
                                return;
                            }
                        SelectedDriver.Task.CruiseWithVehicle(NPCVehicle, 8.0f, true);
                        NPCVehicle.Speed = 8.0f;
                        Wait(4 * 1000);
                        if (Exists(SelectedDriver))
                        {
                            SelectedDriver.NoLongerNeeded();
                        }
                        if (Exists(NPCVehicle))
                        {
                            NPCVehicle.NoLongerNeeded();
                        }
                            }
                }
            else
            {
    // ++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // On foot, random cars spawn on a street at least 60 meters away from the player
                if (Player.CanControlCharacter)
                {
                // Runs only when the player is not in a vehicle and CanControlCharacter is true.
                // Otherwise nothing spawns this tick.
                NPCVehicle = null;
                SelectedDriver = null;
                rnd = new Random();
                randomVehicle = vehiclenamesarray[rnd.Next(0, vehiclenamesarray.Length)];
                PedModel = modelnamesarray[rnd.Next(0, modelnamesarray.Length)];
                // There are three candidate points in the ped's own frame, each 80 units away:
                // ahead, to the right and to the left.
                Vector3 OffsetPosition1 = Player.Character.GetOffsetPosition(new Vector3(0.0f, 80.0f, 0.0f));
                Vector3 OffsetPosition2 = Player.Character.GetOffsetPosition(new Vector3(80.0f, 0.0f, 0.0f));
                Vector3 OffsetPosition3 = Player.Character.GetOffsetPosition(new Vector3(-80.0f, 0.0f, 0.0f));

                // Next(1, 4) returns 1, 2 or 3 with equal odds. A 3 falls through to the final
                // else and uses the left point.
                int rndnumber = rnd.Next(1, 4);
                        if (rndnumber == 1)
                        {
                        SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition1);
                        }
                        else if (rndnumber == 2)
                        {
                        SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition2);
                        }
                        else
                        {
                        SpawnPosition = World.GetNextPositionOnStreet(OffsetPosition3);
                        }

                        // On foot, a street point closer than 60 units in the horizontal plane
                        // ends the tick. For example, a point 55 units away is dropped, and the
                        // next tick picks a direction again.
                        if (Player.Character.Position.DistanceTo2D(SpawnPosition) < 60.0f)
                        {
                            return;
                        }
                            // From here the steps are the same as in the vehicle blocks: retry the
                            // car creation until it exists, align it to the street and shift it
                            // right, then create the driver above the car.
                            while (!Exists(NPCVehicle))
                            {
                                NPCVehicle = World.CreateVehicle(new Model(randomVehicle), SpawnPosition);
                            }
                        NPCVehicle.EngineRunning = true;
                        NPCVehicle.PlaceOnNextStreetProperly();
                        NPCVehicle.Position = NPCVehicle.GetOffsetPosition(new Vector3(2.8f, 0.0f, 0.0f));

                            while (!Exists(SelectedDriver))
                            {
                                SelectedDriver = World.CreatePed(PedModel, NPCVehicle.GetOffsetPosition(new Vector3(0.0f, 0.0f, 200.0f)));
                                if (!Exists(SelectedDriver))
                                {
                                    Wait(10);
                                }
                            }
                            // As before, the driver goes in only when the car still exists and its
                            // driver seat is free. In either other case the tick ends after
                            // deleting what was created.
                            if (Exists(NPCVehicle) && NPCVehicle.isSeatFree(VehicleSeat.Driver))
                            {
                                SelectedDriver.WarpIntoVehicle(NPCVehicle, VehicleSeat.Driver);
                            }
                            else if (Exists(NPCVehicle))
                            {
                                SelectedDriver.NoLongerNeeded();
                                SelectedDriver.Delete();
                                NPCVehicle.NoLongerNeeded();
                                NPCVehicle.Delete();
                                return;
                            }
                            else
                            {
                                SelectedDriver.NoLongerNeeded();
                                SelectedDriver.Delete();
                                return;
                            }
                        // On-foot spawns use the slower speed of 8 and a 4 second hold before both
                        // entities are released to the game.
                        SelectedDriver.Task.CruiseWithVehicle(NPCVehicle, 8.0f, true);
                        NPCVehicle.Speed = 8.0f;
                        Wait(4 * 1000);
                        if (Exists(SelectedDriver))
                        {
                            SelectedDriver.NoLongerNeeded();
                        }
                        if (Exists(NPCVehicle))
                        {
                            NPCVehicle.NoLongerNeeded();
                        }
                }
          }
        }
    }
}
