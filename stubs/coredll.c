/*
 * Stand-in for the CM-T35 board's Windows CE coredll.dll and its NAND, built as libcoredll.so so
 * that the updater runs off the board under Mono. It is not part of the product.
 *
 * ActivateDeviceEx and DeactivateDevice succeed; CreateFileW opens only the device "RAW0:";
 * DeviceIoControl serves the six FMD wrapper ioctls of CMT35PlatformInfo on a simulated NAND of
 * 4096 blocks of 64 sectors of 2048 bytes, with 8 bytes of metadata (SectorInfo) a sector.
 *
 * The NAND lives in the file named by CMT35_NAND_IMAGE (default nand.img), so a later run sees
 * an earlier one's writes: all sectors' data, then all sectors' metadata, every byte stored
 * inverted so that a hole reads back as erased (0xFF). Erasing punches the block out of the file
 * instead of writing it. Programming only clears bits, as on NAND.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define SECTOR_SIZE 2048
#define SECTORS_PER_BLOCK 64
#define NUM_BLOCKS 4096
#define META_SIZE 8
#define BLOCK_SIZE ((uint64_t)SECTOR_SIZE * SECTORS_PER_BLOCK)
#define NUM_SECTORS ((uint64_t)NUM_BLOCKS * SECTORS_PER_BLOCK)
#define DATA_AREA (NUM_SECTORS * SECTOR_SIZE)
#define FILE_SIZE (DATA_AREA + NUM_SECTORS * META_SIZE)

#define IOCTL_FMD_GET_INFO_WRAPPER 0x00222000
#define IOCTL_FMD_READ_SECTOR_WRAPPER 0x00222004
#define IOCTL_FMD_WRITE_SECTOR_WRAPPER 0x00222008
#define IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER 0x0022200C
#define IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER 0x00222010
#define IOCTL_FMD_ERASE_BLOCK_WRAPPER 0x00222014

#define BLOCK_STATUS_BAD 0x02
#define BLOCK_STATUS_READONLY 0x04
#define BLOCK_STATUS_RESERVED 0x08
#define OEM_BLOCK_RESERVED 0x01
#define OEM_BLOCK_READONLY 0x02
#define META_OEM_RESERVED 4
#define META_BAD_BLOCK 5

typedef struct
{
    uint32_t sectorId;
    uint8_t *sectorData;
    uint8_t *sectorMetaData;
    uint32_t numOfSectors;
} SectorInfoParams;

typedef struct
{
    uint32_t blockId;
    uint32_t blockStatus;
} BlockStatusInfo;

typedef struct
{
    uint32_t flashType;
    uint32_t dwNumBlocks;
    uint32_t dwBytesPerBlock;
    uint16_t wSectorsPerBlock;
    uint16_t wDataBytesPerSector;
} FlashInfo;

void *ActivateDeviceEx(const uint16_t *devKey, void *regEnts, uint32_t numRegEnts, void *param)
{
    return (void *)1;
}

int DeactivateDevice(void *device)
{
    return 1;
}

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security,
    uint32_t disposition, uint32_t flags, void *templateFile)
{
    static const char deviceName[] = "RAW0:";
    const char *path = getenv("CMT35_NAND_IMAGE");
    struct stat st;
    int fd;
    size_t i;

    for (i = 0; i < sizeof(deviceName); i++)
    {
        if (name[i] != (uint16_t)deviceName[i])
        {
            errno = ENOENT;
            return (void *)-1;
        }
    }
    fd = open(path != NULL ? path : "nand.img", O_RDWR | O_CREAT, 0644);
    if (fd < 0)
    {
        return (void *)-1;
    }
    if (fstat(fd, &st) != 0 || (st.st_size < (off_t)FILE_SIZE && ftruncate(fd, FILE_SIZE) != 0))
    {
        close(fd);
        return (void *)-1;
    }
    /* The handle is the descriptor plus one, so that it is never 0. */
    return (void *)(intptr_t)(fd + 1);
}

static int readBytes(int fd, uint8_t *buffer, size_t count, uint64_t offset)
{
    size_t i;
    if (pread(fd, buffer, count, offset) != (ssize_t)count)
    {
        return 0;
    }
    for (i = 0; i < count; i++)
    {
        buffer[i] ^= 0xFF;
    }
    return 1;
}

static int programBytes(int fd, const uint8_t *buffer, size_t count, uint64_t offset)
{
    uint8_t *stored = malloc(count);
    size_t i;
    int ok = stored != NULL && pread(fd, stored, count, offset) == (ssize_t)count;
    for (i = 0; ok && i < count; i++)
    {
        stored[i] |= (uint8_t)~buffer[i];
    }
    ok = ok && pwrite(fd, stored, count, offset) == (ssize_t)count;
    free(stored);
    return ok;
}

static int transferSectors(int fd, const SectorInfoParams *params, int write)
{
    uint64_t sector = params->sectorId;
    uint64_t count = params->numOfSectors;
    int ok = 1;

    if (sector + count > NUM_SECTORS)
    {
        return 0;
    }
    if (params->sectorData != NULL)
    {
        ok = write ? programBytes(fd, params->sectorData, count * SECTOR_SIZE, sector * SECTOR_SIZE)
                   : readBytes(fd, params->sectorData, count * SECTOR_SIZE, sector * SECTOR_SIZE);
    }
    if (ok && params->sectorMetaData != NULL)
    {
        ok = write ? programBytes(fd, params->sectorMetaData, count * META_SIZE, DATA_AREA + sector * META_SIZE)
                   : readBytes(fd, params->sectorMetaData, count * META_SIZE, DATA_AREA + sector * META_SIZE);
    }
    return ok;
}

/* As Windows CE's FMD: the block's state is in its first sector's metadata. */
static int getBlockStatus(int fd, uint32_t block, uint32_t *status)
{
    uint8_t meta[META_SIZE];
    if (block >= NUM_BLOCKS || !readBytes(fd, meta, META_SIZE, DATA_AREA + (uint64_t)block * SECTORS_PER_BLOCK * META_SIZE))
    {
        return 0;
    }
    *status = 0;
    if (meta[META_BAD_BLOCK] != 0xFF)
    {
        *status |= BLOCK_STATUS_BAD;
    }
    if (!(meta[META_OEM_RESERVED] & OEM_BLOCK_READONLY))
    {
        *status |= BLOCK_STATUS_READONLY;
    }
    if (!(meta[META_OEM_RESERVED] & OEM_BLOCK_RESERVED))
    {
        *status |= BLOCK_STATUS_RESERVED;
    }
    return 1;
}

static int setBlockStatus(int fd, const BlockStatusInfo *info)
{
    uint8_t meta[META_SIZE];
    if (info->blockId >= NUM_BLOCKS)
    {
        return 0;
    }
    memset(meta, 0xFF, sizeof(meta));
    if (info->blockStatus & BLOCK_STATUS_BAD)
    {
        meta[META_BAD_BLOCK] = 0;
    }
    if (info->blockStatus & BLOCK_STATUS_READONLY)
    {
        meta[META_OEM_RESERVED] &= (uint8_t)~OEM_BLOCK_READONLY;
    }
    if (info->blockStatus & BLOCK_STATUS_RESERVED)
    {
        meta[META_OEM_RESERVED] &= (uint8_t)~OEM_BLOCK_RESERVED;
    }
    return programBytes(fd, meta, META_SIZE, DATA_AREA + (uint64_t)info->blockId * SECTORS_PER_BLOCK * META_SIZE);
}

static int eraseBlock(int fd, uint32_t block)
{
    int mode = FALLOC_FL_PUNCH_HOLE | FALLOC_FL_KEEP_SIZE;
    if (block >= NUM_BLOCKS)
    {
        return 0;
    }
    return fallocate(fd, mode, block * BLOCK_SIZE, BLOCK_SIZE) == 0
        && fallocate(fd, mode, DATA_AREA + (uint64_t)block * SECTORS_PER_BLOCK * META_SIZE, SECTORS_PER_BLOCK * META_SIZE) == 0;
}

int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize,
    uint32_t *bytesReturned, void *overlapped)
{
    int fd = (int)(intptr_t)device - 1;
    int ok = 0;

    switch (code)
    {
    case IOCTL_FMD_GET_INFO_WRAPPER:
        if (out != NULL && outSize >= sizeof(FlashInfo))
        {
            FlashInfo info = { 0, NUM_BLOCKS, (uint32_t)BLOCK_SIZE, SECTORS_PER_BLOCK, SECTOR_SIZE };
            memcpy(out, &info, sizeof(info));
            *bytesReturned = sizeof(info);
            ok = 1;
        }
        break;
    case IOCTL_FMD_READ_SECTOR_WRAPPER:
    case IOCTL_FMD_WRITE_SECTOR_WRAPPER:
        ok = in != NULL && inSize >= sizeof(SectorInfoParams)
            && transferSectors(fd, in, code == IOCTL_FMD_WRITE_SECTOR_WRAPPER);
        break;
    case IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER:
        ok = in != NULL && inSize >= sizeof(uint32_t) && out != NULL && outSize >= sizeof(uint32_t)
            && getBlockStatus(fd, *(uint32_t *)in, out);
        break;
    case IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER:
        ok = in != NULL && inSize >= sizeof(BlockStatusInfo) && setBlockStatus(fd, in);
        break;
    case IOCTL_FMD_ERASE_BLOCK_WRAPPER:
        ok = in != NULL && inSize >= sizeof(uint32_t) && eraseBlock(fd, *(uint32_t *)in);
        break;
    }
    if (!ok)
    {
        errno = EINVAL;
    }
    return ok;
}
