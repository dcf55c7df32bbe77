create table if not exists status ( createdat text, id integer, text text, source text, truncated boolean,
    inreplystatusid integer, inreplyuserid integer, favorited boolean, inreplyscreenname text,
    recipientid integer, categoryid integer, name text, screenname text, hidden boolean );
create table if not exists category ( name text, description text, parentid integer );
create table if not exists recipient ( name text, sinceid integer, last_check integer );
