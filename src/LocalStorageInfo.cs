/*
 * Holds the device, region and entity tree built from the configuration and finishes it before
 * commands run. Lookups compare integer ids across all three levels and return the first match.
 * ResolvePlatformDependencies copies each device's real sector, block and total size from the
 * platform and replaces keyword placeholders; ResolveLayoutDependencies then places regions inside
 * each device and entities inside each region. The platform step must come first: layout reads the
 * device length, which stays -1 until resolved, and with that value no region is placed at all.
 */
using System;
using System.Collections.Generic;

using Updater.Device;
using Updater.Utils;

namespace Updater
{
    public class LocalStorageInfo
    {
        List<DeviceInfo> _devices;
        /// <summary>
        /// The parsed XML view is only stored and handed back through XmlStorageInfo; nothing here
        /// reads it.
        /// </summary>
        XmlLocalStorageInfo _xmlInfo;

        public LocalStorageInfo()
        {
            _devices = new List<DeviceInfo>();
        }

        public XmlLocalStorageInfo XmlStorageInfo 
        {
            get
            {
                return _xmlInfo;
            }
            set
            {
                _xmlInfo = value;
            }
        }

        public IList<DeviceInfo> Devices
        {
            get
            {
                return _devices.AsReadOnly();
            }
        }

        /// <summary>
        /// No duplicate check; device order is the search order of every lookup.
        /// </summary>
        public void AddDeviceInfo(DeviceInfo deviceInfo)
        {
            _devices.Add(deviceInfo);
        }

        public void updateLocalStorageInfo(RemoteStorageAccess remoteStorageAccess)
        {
        }

        /// <summary>
        /// Returns the device owning the id, whether the id belongs to the device itself, one of
        /// its regions or one of its entities; null when nothing matches.
        /// </summary>
        public DeviceInfo GetTargetDevice(int id)
        {
            foreach (DeviceInfo deviceInfo in _devices)
            {
                if (deviceInfo.Id == id)
                {
                    return deviceInfo;
                }
                foreach (RegionInfo regionInfo in deviceInfo.Regions)
                {
                    if (regionInfo.Id == id)
                    {
                        return deviceInfo;
                    }
                    foreach (EntityInfo entityInfo in regionInfo.Entities)
                    {
                        if (entityInfo.Id == id)
                        {
                            return deviceInfo;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks each device, then each of its regions, then that region's entities, returning the
        /// first object whose id matches. Because the typed getters below build on this, an id
        /// shared by a region and one of its entities makes GetEntityInfo return null, since the
        /// region is met first.
        /// </summary>
        public object GetTargetInfo(int id)
        {
            foreach (DeviceInfo deviceInfo in _devices)
            {
                if (deviceInfo.Id == id)
                {
                    return deviceInfo;
                }
                foreach (RegionInfo regionInfo in deviceInfo.Regions)
                {
                    if (regionInfo.Id == id)
                    {
                        return regionInfo;
                    }
                    foreach (EntityInfo entityInfo in regionInfo.Entities)
                    {
                        if (entityInfo.Id == id)
                        {
                            return entityInfo;
                        }
                    }
                }
            }
            return null;
        }
        public EntityInfo GetEntityInfo(int entityId)
        {
            object targetInfo = GetTargetInfo(entityId);
            if (targetInfo is EntityInfo)
            {
                return (EntityInfo)targetInfo;
            }
            return null;
        }
        public RegionInfo GetRegionInfo(int regionId)
        {
            object targetInfo = GetTargetInfo(regionId);
            if (targetInfo is RegionInfo)
            {
                return (RegionInfo)targetInfo;
            }
            return null;
        }
        public DeviceInfo GetDeviceInfo(int deviceId)
        {
            object targetInfo = GetTargetInfo(deviceId);
            if (targetInfo is DeviceInfo)
            {
                return (DeviceInfo)targetInfo;
            }
            return null;
        }

        /// <summary>
        /// Resolves information that depends on the platform
        /// </summary>
        public void ResolvePlatformDependencies()
        {
            
            // One raw info per device, fetched by access type and chip id; every region and entity
            // of the device is resolved against it.
            Device.Platform platform = PlatformCreator.Instance.GetPlatform();
            RawDeviceInfo rawInfo;
            foreach (DeviceInfo deviceInfo in Devices)
            {
                
                rawInfo = platform.GetRawDeviceInfo(deviceInfo.Type, deviceInfo.ChipId);
                // The comparisons only guard the writes; afterwards the device's sector size,
                // block size and length always equal the raw values.
                if (deviceInfo.SectorSize != rawInfo.SectorSize)
                {
                    deviceInfo.SectorSize = rawInfo.SectorSize;
                }
                if (deviceInfo.BlockSize != rawInfo.BlockSize)
                {
                    deviceInfo.BlockSize = rawInfo.BlockSize;
                }

                if (deviceInfo.Length != rawInfo.DeviceSize)
                {
                    deviceInfo.Length = rawInfo.DeviceSize;
                }

                if (deviceInfo.SourceInfo != null && deviceInfo.SourceInfo.Valid)
                {
                    deviceInfo.SourceInfo.ResolveSourceFileName();
                }
                
                // Only the UndefinedValues placeholders are replaced, and numeric values and -1
                // stay as they are. Regions handle the block and sector placeholders; only
                // entities below also handle the file-size one.
                foreach (RegionInfo regionInfo in deviceInfo.Regions)
                {
                    // Update region Alignment
                    
                    if (regionInfo.Alignment == (long)UndefinedValues.UndefinedBlockSizeValue)
                    {
                        regionInfo.Alignment = rawInfo.BlockSize;
                    }
                    else if (regionInfo.Alignment == (long)UndefinedValues.UndefinedSectorSizeValue)
                    {
                        regionInfo.Alignment = rawInfo.SectorSize;
                    }

                    // Update Regions Lengths
                    if (regionInfo.Length == (long)UndefinedValues.UndefinedBlockSizeValue)
                    {
                        regionInfo.Length = rawInfo.BlockSize;
                    }
                    else if (regionInfo.Length == (long)UndefinedValues.UndefinedSectorSizeValue)
                    {
                        regionInfo.Length = rawInfo.SectorSize;
                    }

                   
                    if (regionInfo.SourceInfo != null && regionInfo.SourceInfo.Valid)
                    {
                        regionInfo.SourceInfo.ResolveSourceFileName();
                    }

                    foreach (EntityInfo entityInfo in regionInfo.Entities)
                    {
                        // Update Entity Alignments
                        if (entityInfo.Alignment == (long)UndefinedValues.UndefinedBlockSizeValue)
                        {
                            entityInfo.Alignment = rawInfo.BlockSize;
                        }
                        else if (entityInfo.Alignment == (long)UndefinedValues.UndefinedSectorSizeValue)
                        {
                            entityInfo.Alignment = rawInfo.SectorSize;
                        }

                        //Update entity lengths.

                        if (entityInfo.Length == (long)UndefinedValues.UndefinedBlockSizeValue)
                        {
                            entityInfo.Length = rawInfo.BlockSize;
                        }
                        else if (entityInfo.Length == (long)UndefinedValues.UndefinedSectorSizeValue)
                        {
                            entityInfo.Length = rawInfo.SectorSize;
                        }
                        else if (entityInfo.Length == (long)UndefinedValues.UndefinedFileValue)
                        {
                            // An auto entity length becomes the size reported by the entity's
                            // source; this runs before that source's file name is resolved below.
                            entityInfo.Length = entityInfo.SourceInfo.ResolveSourceFileSize();
                        }

                        
                        if (entityInfo.SourceInfo != null && entityInfo.SourceInfo.Valid)
                        {
                            entityInfo.SourceInfo.ResolveSourceFileName();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Places regions by working inward from both ends of the device: startPos is the first
        /// free byte from the front and lastPos the end of free space from the back. Example with
        /// Length 0x1000 and regions A (fixed start 0, actual length 0x100), B (variable start and
        /// length) and C (variable start, length 0x200): A moves startPos to 0x100; B gets start
        /// 0x100 and provisional length 0xF00; then C is placed at 0xE00 and B shrinks to 0xD00.
        /// </summary>
        private void ResolveRegionDependencies(DeviceInfo deviceInfo)
        {

            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            long startPos = 0;
            long lastPos = deviceInfo.Length;
            int ascIndex = 0;
            int descIndex = deviceInfo.Regions.Count - 1;
            // Stops when the two indices cross or free space is used up; any region not reached
            // keeps its values.
            while (ascIndex <= descIndex && startPos < lastPos)
            {
                RegionInfo ascRegion = deviceInfo.Regions[ascIndex];
                RegionInfo descRegion = deviceInfo.Regions[descIndex];
                
                if (parser.isValidNumber(ascRegion.Start) && parser.isValidNumber(ascRegion.Length))
                {
                    // A fully fixed region only advances the front cursor; the back is not
                    // examined in this pass.
                    startPos = ascRegion.Start + ascRegion.GetActualLength();
                    ascIndex++;
                }
                else
                {
                    if (parser.isVariableNumber(ascRegion.Start) && parser.isValidNumber(ascRegion.Length))
                    {
                        ascRegion.Start =  startPos;
                         startPos += ascRegion.GetActualLength(); 
                    }
                    else if (parser.isValidNumber(ascRegion.Start) && parser.isVariableNumber(ascRegion.Length))
                    {
                        ascRegion.Start = startPos;
                       // A variable-length region takes all remaining space for now; the back-end
                       // step below may shrink it.
                       ascRegion.Length = lastPos - startPos;
                        startPos = lastPos;
                    }
                    else if (parser.isVariableNumber(ascRegion.Start) && parser.isVariableNumber(ascRegion.Length))
                    {
                        ascRegion.Start = startPos;
                        ascRegion.Length = lastPos - ascRegion.Start;
                        startPos = lastPos;
                    }
                    if (ascIndex == descIndex)
                    {
                        // If it just one region, we already fixate it.
                        // So there's no reason to continue. 
                        return;
                    }

                    // We've modify the start region and the length of the first variable
                    // region , we now continue to the last region
                    ascIndex++;
                    if (parser.isVariableNumber(descRegion.Start) && parser.isValidNumber(descRegion.Length))
                    {
                        // We take back the length, so we know where to place this
                        // region at it's end. Then we take it out that length 
                        // to know where the last valid position should be.
                        lastPos = lastPos - descRegion.GetActualLength();
                        descRegion.Start = lastPos;

                        //Now we modify the length of the previous variable length region.
                        ascRegion.Length = lastPos - ascRegion.Start;
                        
                    }
                    else if (parser.isValidNumber(descRegion.Start) && parser.isValidNumber(descRegion.Length))
                    {
                        // A fully fixed back region just reserves its space by moving lastPos; its
                        // own start is left as given.
                        lastPos = lastPos - descRegion.GetActualLength();
                    }
                    descIndex--;
                }
                
            }
        }

        /// <summary>
        /// Places entities inside one region using offsets relative to the region and, when the
        /// region has no valid length, derives it from its last entity.
        /// </summary>
        public void ResolveEntityDependencies(RegionInfo regionInfo)
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            EntityInfo entityInfo, prevEntityInfo;
            int prevIndex = 0;
            // The first entity without an offset starts at the region's start.
            if (regionInfo.Entities.Count > 0 && !parser.isValidNumber(regionInfo.Entities[0].Offset))
            {
                regionInfo.Entities[0].Offset = 0;
            }
            // prevIndex always equals i-1, so each entity is compared with the one just before it.
            // A missing offset is set to the end of the previous entity, when that entity's offset
            // and length are both known. The chain only propagates forward.
            for (int i = 1; i < regionInfo.Entities.Count; i++)
            {
                prevEntityInfo = regionInfo.Entities[prevIndex];
                entityInfo = regionInfo.Entities[i];
                // We can use both
                if (parser.isValidNumber(prevEntityInfo.Offset) && parser.isValidNumber(prevEntityInfo.Length))
                {
                    // A missing offset stays unset when the previous entity's length is not a
                    // valid number, and the next entity then cannot be placed either, because its
                    // predecessor's offset is unset.
                    if (!parser.isValidNumber(entityInfo.Offset))
                    {
                        // Example: a previous offset of 0x40 with an actual length of 0x20 gives
                        // 0x60.
                        entityInfo.Offset = prevEntityInfo.Offset + prevEntityInfo.GetActualLength();
                    }
                }
                prevIndex++;
            }

            if (regionInfo.Entities.Count > 0)
            {
                entityInfo = regionInfo.Entities[regionInfo.Entities.Count - 1];
                // If not regionLength, update it with the last enitty + offset.
                if (!parser.isValidNumber(regionInfo.Length))
                {
                    // The region length uses the last entity's Length, while placement above uses
                    // GetActualLength; for example, offset 0x60 and length 0x20 give 0x80.
                    if (parser.isValidNumber(entityInfo.Offset) && parser.isValidNumber(entityInfo.Length))
                    {
                        regionInfo.Length = entityInfo.Offset + entityInfo.Length;
                    }
                }
            }
        }
            
        /// <summary>
        /// Debug output, with one tab of indentation per tree level.
        /// </summary>
        public void DumpLocalStorageInfo()
        {
            Logger.Instance.Debug("LocalStorageInfo.DumpLocalStorageInfo:");
            foreach (DeviceInfo deviceInfo in _devices)
            {
                deviceInfo.DumpDeviceInfo("\t");
                foreach (RegionInfo regionInfo in deviceInfo.Regions)
                {
                    regionInfo.DumpRegionInfo("\t\t");
                    foreach (EntityInfo entityInfo in regionInfo.Entities)
                    {
                        entityInfo.DumpEntityInfo("\t\t\t");
                    }
                }
            }
        }


        /// <summary>
        /// Resolves information that depends on the layout
        /// </summary>
        public void ResolveLayoutDependencies()
        {
            // Region placement runs before the entity pass, so a region length that
            // ResolveEntityDependencies derives from its entities is not used when regions are
            // placed.
            foreach (DeviceInfo deviceInfo in Devices)
            {
                ResolveRegionDependencies(deviceInfo);
                foreach (RegionInfo regionInfo in deviceInfo.Regions)
                {
                    ResolveEntityDependencies(regionInfo);  
                }
            }
        }
    }
}
