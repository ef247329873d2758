-- Stand-in side of the SqlClient stand-in: the SQL Server functions and operators that DAO's SQL uses,
-- written for PostgreSQL. Loaded once into the membersystem database, before the schema.
CREATE FUNCTION scope_identity() RETURNS bigint AS 'SELECT lastval()' LANGUAGE sql;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
