-- The warehouse's SQL Server schema: every table and column the app's server calls use.
-- Keys that INSERTs leave out are filled by NEWID(). Date and time values are written
-- 'yyyy-MM-dd HH:mm:ss' in data scripts.

CREATE TABLE [Status] (
    [StatusID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [StatusDescription] nvarchar(100) NOT NULL
);

-- Sample Submission sets submitted samples to the state described 'Submitted'; order picking
-- and Stocktake's Update use the status described 'Complete'.
CREATE TABLE [SampleState] (
    [SampleStateID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [SampleStateDescription] nvarchar(100) NOT NULL
);

CREATE TABLE [Sample] (
    [SampleGuid] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [SampleCode] bigint NOT NULL,
    [SampleDate] datetime NULL,
    [SampleDescription] nvarchar(200) NULL,
    [SampleStateID] uniqueidentifier NULL,
    [SampleCreated] datetime NULL
);

CREATE TABLE [Product] (
    [ProductGuid] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [ProductCode] nvarchar(50) NOT NULL,
    [ProductDescription] nvarchar(200) NULL,
    [ProductActive] bit NOT NULL DEFAULT 1
);

CREATE TABLE [Warehouse] (
    [WarehouseID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [WarehouseName] nvarchar(100) NOT NULL
);

CREATE TABLE [Location] (
    [LocationID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [WarehouseID] uniqueidentifier NOT NULL,
    [AisleNumber] nvarchar(10) NOT NULL,
    [RowNumber] int NOT NULL,
    [Destination] nvarchar(100) NULL
);

CREATE TABLE [BagRequest] (
    [BagRequestID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [LocationID] uniqueidentifier NOT NULL,
    [BagRequestQty] int NOT NULL,
    [BagRequestDate] datetime NOT NULL
);

CREATE TABLE [Employee] (
    [EmployeeID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [EmployeeFirstName] nvarchar(100) NULL,
    [EmployeeLastName] nvarchar(100) NULL,
    [EmployeeUserCode] nvarchar(20) NOT NULL,
    [EmployeePassword] nvarchar(100) NOT NULL
);

CREATE TABLE [Customer] (
    [CustomerID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [CustomerName] nvarchar(200) NOT NULL
);

CREATE TABLE [Config] (
    [ConfigName] nvarchar(100) NOT NULL PRIMARY KEY,
    [ConfigValue] nvarchar(4000) NULL
);

CREATE TABLE [Order] (
    [OrderGuid] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [OrderID] nvarchar(50) NOT NULL,
    [OrderDeliveryDate] datetime NOT NULL,
    [OrderedQty] decimal(18,2) NOT NULL DEFAULT 0,
    [DispatchedQty] decimal(18,2) NOT NULL DEFAULT 0,
    [DispatchedWeight] decimal(18,2) NOT NULL DEFAULT 0,
    [StatusID] uniqueidentifier NULL
);

CREATE TABLE [OrderDetail] (
    [OrderDetailID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [OrderID] uniqueidentifier NOT NULL,
    [ProductCode] nvarchar(50) NOT NULL,
    [OrderedQty] decimal(18,2) NOT NULL DEFAULT 0,
    [PickedQty] decimal(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE [Truck] (
    [TruckID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [TruckPlate] nvarchar(20) NOT NULL
);

CREATE TABLE [Trailer] (
    [TrailerID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [TrailerPlate] nvarchar(20) NOT NULL,
    [TruckID] uniqueidentifier NOT NULL
);

CREATE TABLE [Loading] (
    [LoadingGuid] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [LoadingID] bigint NOT NULL,
    [LoadingDate] datetime NOT NULL,
    [LoadingNote] nvarchar(500) NULL,
    [LoadingNetWeight] decimal(18,2) NULL,
    [LoadingTareWeight] decimal(18,2) NULL,
    [LoadDeliveredDate] datetime NULL,
    [EmployeeID] uniqueidentifier NOT NULL,
    [OrderID] uniqueidentifier NOT NULL
);

CREATE TABLE [LoadingDetail] (
    [LoadingDetailID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [LoadingID] uniqueidentifier NOT NULL,
    [ProductCode] nvarchar(50) NOT NULL,
    [OrderedQty] decimal(18,2) NULL,
    [LoadedQty] decimal(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE [Bag] (
    [BagGuid] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (NEWID()),
    [BagID] nvarchar(50) NOT NULL,
    [SampleGuid] uniqueidentifier NULL,
    [ProductCode] nvarchar(50) NULL,
    [BagWeight] decimal(18,2) NOT NULL DEFAULT 0,
    [LocationID] uniqueidentifier NULL,
    [LoadingDetailID] uniqueidentifier NULL,
    [TruckID] uniqueidentifier NULL,
    [TrailerID] uniqueidentifier NULL,
    [OrderDetailID] uniqueidentifier NULL,
    [StatusID] uniqueidentifier NULL
);
