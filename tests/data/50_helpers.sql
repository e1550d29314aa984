-- helpers: a hash-stored file logged without an uploader, so it lies on disk as path/name.md5
-- (00_base.sql's 0cc175b9... has opt_user 2 and lies as path/md5). No hand-made ids needed.
insert into XT_FILE_LOG (file_md5, file_path, file_name, file_dt, opt_user, id_bak, file_size, file_full)
    values ('92eb5ffee6ae2fec3ad71c777531578f', '/App_Files/Help', 'manual.pdf', '2024-05-01 10:00:00', null, null, 2048, null);
GO
