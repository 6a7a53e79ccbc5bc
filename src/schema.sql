-- The events store of the Events service (PostgreSQL). Column names follow the domain's property
-- names, so that Dapper maps them.
CREATE TABLE IF NOT EXISTS events (
    eventno            bigserial PRIMARY KEY,
    eventguid          uuid NOT NULL UNIQUE,
    externid           text,
    domainid           text NOT NULL,
    eventtypeid        text NOT NULL,
    deviceid           text,
    devicename         text,
    deviceclientid     text,
    personid           text,
    personlastname     text,
    personfirstname    text,
    personno           text,
    personclientid     text,
    credentialid       text,
    credentialno       text,
    credentialclientid text,
    username           text,
    workstationname    text,
    areaid             text,
    areaname           text,
    areaclientid       text,
    text               text,
    creationtime       timestamptz NOT NULL,
    inserttime         timestamptz NOT NULL DEFAULT now(),
    properties         text NOT NULL
);

CREATE INDEX IF NOT EXISTS events_creationtime ON events (creationtime);
CREATE INDEX IF NOT EXISTS events_externid ON events (externid);

-- Ids of the commands already handled, so that a repeated one is turned away.
CREATE TABLE IF NOT EXISTS requests (
    id   uuid PRIMARY KEY,
    name text NOT NULL,
    time timestamptz NOT NULL
);
