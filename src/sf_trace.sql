-- The table PresFingerUploader records its uploads in (TableName; sf_trace by default).
-- status: 0 Saved, 1 ToPlatform, 2 ToMom (TraceSyncStatus).
create table if not exists sf_trace (
    id serial primary key,
    post_json text not null,
    data_hash text not null,
    hash text not null,
    gtins text,
    status integer not null default 0
);
