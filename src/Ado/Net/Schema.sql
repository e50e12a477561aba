-- Schema of the inspection core's databases: GardatraCellsDB (results, settings, link settings) and
-- CCS (the control centre's copy of each cell, one table per line: Cell001 for line 1).
-- Plain T-SQL for SQL Server; the SQL Server stand-in (stubs/SqlServer) runs it at start with --schema.
create database GardatraCellsDB
GO
USE GardatraCellsDB
GO
-- One row per inspected cell (SqlAoi.InsertCellToDataSet, UpdateImagePath).
create table dbo.Cells (
    Id int identity(1,1) primary key,
    CellId int,
    ColorClass int,
    Quality int,
    BackQuality int,
    Width float,
    Height float,
    Phi float,
    Warpage float,
    DateTime datetime,
    Remark nvarchar(max),
    ColorValue1 float,
    ColorValue2 float,
    ColorValue3 float,
    FingerInterruptionMaxLength float,
    FingerInterruptionNum int,
    FingerFatWidth float,
    FingerOffset float,
    BrokenChamfer int,
    ChippingArea float,
    StainArea float,
    WhiteArea float,
    ColorBlockArea float,
    LatticeArea float,
    ColorNG bit,
    CANG bit,
    PrintNG bit,
    StainNG bit,
    SurfaceNG bit,
    ChamferNG bit,
    ChippingNG bit,
    BackgroundNG bit,
    FingerWidthNG bit,
    FingerWidthMaxLength float,
    BatchNum nvarchar(100),
    POSITION nvarchar(100),
    NGType nvarchar(255),
    SqlPositions nvarchar(100),
    Print2NG bit,
    Surfaces1num int,
    Surfaces2Area float,
    Surfaces2num int,
    Surfaces3Area float,
    Surfaces3num int,
    Surfaces4Area float,
    Surfaces4num int,
    Surfaces5Area float,
    Surfaces5num int,
    Surfaces6Area float,
    Surfaces6num int,
    Surfaces7Area float,
    Surfaces7num int,
    Surfaces8Area float,
    Surfaces8num int,
    Surfaces9Area float,
    Surfaces9num int,
    Surfaces10Area float,
    Surfaces10num int,
    XiancuNum int,
    XiancuHeight float,
    Rang float,
    MeanH float,
    MeanL float,
    Deviation float,
    Distance1 float,
    Distance2 float,
    Distance3 float,
    Distance4 float,
    ChippingNum int,
    Smean float,
    Vmean float,
    Srang float,
    Vrang float,
    S_V float,
    EdgeNG bit,
    SurfaceDetection1NG bit,
    SurfaceDetection2NG bit,
    SurfaceDetection3NG bit,
    SurfaceDetection4NG bit,
    SurfaceDetection5NG bit,
    SurfaceDetection6NG bit,
    SurfaceDetection7NG bit,
    SurfaceDetection8NG bit,
    SurfaceDetection9NG bit,
    SurfaceDetection10NG bit,
    hv_Area_Value nvarchar(255),
    hv_Radius_Value nvarchar(255),
    hv_Circularity_Value nvarchar(255),
    hv_Ratio_Value nvarchar(255),
    hv_C3_Distance nvarchar(255),
    BoatId nvarchar(100),
    TubeID nvarchar(100),
    ThickValue float,
    RoiNG bit,
    CraftID nvarchar(100),
    NumberOfUse nvarchar(100),
    WarmArea nvarchar(100),
    PanCakeNG bit,
    ImagePath nvarchar(500)
)
GO
-- Downtime minutes per hour (SqlAoi.UpdateUpTime).
create table dbo.UpTime (
    Id int identity(1,1) primary key,
    Hour datetime,
    HourDownTime int
)
GO
-- NG code and priority of each detector function (CoreManager.GetFuncNameId).
create table dbo.FuncNameId (
    Id int identity(1,1) primary key,
    Classification nvarchar(100),
    FuncName nvarchar(100),
    Priority int
)
GO
-- Display names of recipe parameters; Type 0 rows are read (CoreManager.GetFuncNameId).
create table dbo.RcpShowName (
    Id int identity(1,1) primary key,
    Classification nvarchar(100),
    FuncName nvarchar(100),
    ParamName nvarchar(100),
    Type int,
    ShowName nvarchar(100),
    UnionId int,
    UnitType int,
    UnitValue int
)
GO
-- Only-one-NG ranking per classification (CoreManager.GetPlPriority).
create table dbo.PlPriority (
    Id int identity(1,1) primary key,
    Name nvarchar(100),
    NameEn nvarchar(100),
    Priority int,
    ProLevel int,
    Classification nvarchar(100)
)
GO
-- Key/value settings; the column order matches Model.Config's constructor (CoreManager.GetConfigByName).
create table dbo.Config (
    Id int identity(1,1) primary key,
    [Key] nvarchar(100),
    [Value] nvarchar(max),
    Remark nvarchar(255)
)
GO
-- Link settings: one row per parameter or action step (CommDataTool).
create table dbo.CcCommunications (
    Id int identity(1,1) primary key,
    Name nvarchar(100),
    SequenceIndex int,
    ActionIndex int,
    ActionInTest bit,
    ParamName nvarchar(100),
    [Value] nvarchar(255),
    Remark nvarchar(255),
    MsgSettingID int
)
GO
-- Message layouts of the link, Type 0 receive and 1 send (CommDataTool).
create table dbo.CommMsgSetting (
    Id int identity(1,1) primary key,
    MessageLength int,
    Identification int,
    ReceivedValue int,
    PhotoFinishedValue int,
    SendingValue int,
    IDLength int,
    IDStartingPosition int,
    ColorPosition int,
    ResultPosition int,
    Special1 int,
    Special2 int,
    Special3 int,
    Type int
)
GO
create database CCS
GO
USE CCS
GO
-- The control centre's copy of each cell of line 1 (SqlAoi.CcsDbSave).
create table dbo.Cell001 (
    Id int identity(1,1) primary key,
    AlgorithmNameEn nvarchar(255),
    DefectNameEn nvarchar(255),
    NameCn nvarchar(255),
    DateTime datetime,
    CellId int,
    Quality int
)
GO
